using System;
using System.Collections.Generic;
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
    /// Defers work to the engine thread while the game loop runs on its own thread.
    /// </summary>
    public class ActionQueue
    {
        private readonly Queue<Action> _actions = new Queue<Action>();
        private bool _enabled;

        public static ActionQueue Instance { get; } = new ActionQueue();

        public bool IsEnabled()
        {
            return _enabled;
        }

        public void SetEnabled(bool enabled)
        {
            _enabled = enabled;
        }

        public void Enqueue(Action action)
        {
            lock (_actions)
            {
                _actions.Enqueue(action);
            }
        }

        /// <summary>
        /// Runs the queued actions; the engine thread calls it once per frame.
        /// </summary>
        public void Execute()
        {
            while (true)
            {
                Action action;
                lock (_actions)
                {
                    if (_actions.Count == 0)
                    {
                        return;
                    }

                    action = _actions.Dequeue();
                }

                action();
            }
        }
    }
}
