// Stand-in for the Windows Runtime (not the real one): the UI dispatcher.
// RunAsync runs the callback at once on the calling thread. Work the XAML stand-ins post (media opened/ended)
// runs after the outermost RunAsync callback returns, or at the next CompositionTarget.RaiseRendering.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.UI.Core
{
    public delegate void DispatchedHandler();

    public enum CoreDispatcherPriority
    {
        Idle = -2,
        Low = -1,
        Normal = 0,
        High = 1,
    }

    public sealed class CoreDispatcher
    {
        [ThreadStatic]
        private static int _depth;

        private readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
        private readonly Thread _thread = Thread.CurrentThread;

        internal CoreDispatcher()
        {
        }

        public bool HasThreadAccess => Thread.CurrentThread == _thread;

        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            var task = Task.CompletedTask;
            _depth++;
            try
            {
                agileCallback();
            }
            catch (Exception e)
            {
                task = Task.FromException(e);
            }
            finally
            {
                _depth--;
            }
            if (_depth == 0)
            {
                RunPosted();
            }
            return new AsyncTask(task);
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
