// Stand-in for the Windows Runtime (not the real one): Windows.Foundation.
using System;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public interface IAsyncAction
    {
        void GetResults();
    }

    public interface IAsyncOperation<TResult>
    {
        TResult GetResults();
    }

    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
        TResult GetResults();
    }

    // Every async object of this stand-in wraps a Task; AsTask/GetAwaiter hand that Task back.
    internal sealed class AsyncTask : IAsyncAction
    {
        internal readonly Task Task;

        internal AsyncTask(Task task)
        {
            Task = task;
        }

        public void GetResults() => Task.GetAwaiter().GetResult();

        // Runs the work now; its result or exception completes the returned operation.
        internal static AsyncTask<T> Of<T>(Func<T> work)
        {
            try
            {
                return new AsyncTask<T>(Task.FromResult(work()));
            }
            catch (Exception e)
            {
                return new AsyncTask<T>(Task.FromException<T>(e));
            }
        }
    }

    internal sealed class AsyncTask<T> : IAsyncOperation<T>, IAsyncOperationWithProgress<T, uint>
    {
        internal readonly Task<T> Task;

        internal AsyncTask(Task<T> task)
        {
            Task = task;
        }

        public T GetResults() => Task.GetAwaiter().GetResult();
    }
}
