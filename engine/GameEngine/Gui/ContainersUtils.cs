using System;
using System.Collections.Generic;

namespace Torrarex.GameEngine.Gui
{
    public static class ContainersUtils
    {
        // Walks a dictionary enumerator and disposes every value that is disposable.
        public static void ExecuteDispose<TKey, TValue>(IEnumerator<KeyValuePair<TKey, TValue>> enumerator)
        {
            while (enumerator.MoveNext())
            {
                (enumerator.Current.Value as IDisposable)?.Dispose();
            }
        }
    }
}
