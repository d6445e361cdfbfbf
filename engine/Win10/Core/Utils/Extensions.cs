/*
 * Helpers that invoke a delegate or dispose an object only when it is not null, and do nothing
 * otherwise.
 */
using System;

namespace Torrarex.Win10.Core.Utils
{
    /// <summary>
    /// Null-safe invocation and disposal helpers.
    /// </summary>
    public static class Extensions
    {
        public static void SafeInvoke(this EventHandler<EventArgs> handler, object sender)
        {
            // Handlers get EventArgs.Empty, as when ResourceHandle raises Loaded.
            handler?.Invoke(sender, EventArgs.Empty);
        }

        public static void SafeInvoke<TArgs>(this EventHandler<TArgs> handler, object sender, TArgs args)
        {
            handler?.Invoke(sender, args);
        }

        public static void SafeInvoke(this Action action)
        {
            action?.Invoke();
        }

        public static void SafeInvoke<T>(this Action<T> action, T arg)
        {
            action?.Invoke(arg);
        }

        public static void SafeDispose(this IDisposable disposable)
        {
            disposable?.Dispose();
        }
    }
}
