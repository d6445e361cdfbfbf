// Stand-in for the Windows Runtime (not the real one): the UI dispatcher.
// RunAsync runs the callback at once on the calling thread; an exception it throws faults the returned action.
// Work the XAML stand-ins post (media opened/ended) runs after the outermost RunAsync callback returns, or at the
// next CompositionTarget.RaiseRendering.
using System;
using System.Collections.Concurrent;
using Windows.Foundation;

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority
    {
        Normal,
    }

    public sealed class CoreDispatcher
    {
        [ThreadStatic]
        private static int _depth;

        private readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();

        internal CoreDispatcher()
        {
        }

        public IAsyncAction RunAsync(CoreDispatcherPriority priority, Action agileCallback)
        {
            _depth++;
            var action = new AsyncTask<object>(() =>
            {
                agileCallback();
                return null;
            });
            _depth--;
            if (_depth == 0)
            {
                RunPosted();
            }
            return action;
        }

        internal void Post(Action action)
        {
            _posted.Enqueue(action);
        }

        internal void RunPosted()
        {
            while (_posted.TryDequeue(out var action))
            {
                _depth++;
                try
                {
                    action();
                }
                finally
                {
                    _depth--;
                }
            }
        }
    }
}
