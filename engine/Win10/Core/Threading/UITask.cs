using System;
using System.Threading.Tasks;

namespace Torrarex.Win10.Core.Threading
{
    /// <summary>
    /// Runs work on the UI thread. Here the host calls in on the UI thread, so the work runs at once.
    /// </summary>
    public static class UITask
    {
        public static Task Run(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        public static Task<T> Run<T>(Func<T> func)
        {
            return Task.FromResult(func());
        }
    }

    /// <summary>
    /// Defers work to the engine thread when the game loop runs on a thread of its own. The loop runs on the
    /// UI thread here (EngineThreadLocation.MainThread), so nothing is deferred: work runs at once.
    /// </summary>
    public class ActionQueue
    {
        public static ActionQueue Instance { get; } = new ActionQueue();

        public bool IsEnabled()
        {
            return false;
        }

        public void Enqueue(Action action)
        {
            action();
        }
    }
}
