// Stand-in for the Windows Runtime (not the real one): Windows.Foundation.
using System;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// Only Width and Height; the Windows Runtime Rect also has X and Y.
    /// </summary>
    public struct Rect
    {
        internal Rect(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public interface IAsyncAction
    {
    }

    public interface IAsyncOperation<TResult>
    {
    }

    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
    }

    // Every async object of this stand-in runs its work at once and wraps the finished Task; AsTask/GetAwaiter hand it back.
    internal sealed class AsyncTask<T> : IAsyncAction, IAsyncOperation<T>, IAsyncOperationWithProgress<T, uint>
    {
        internal readonly Task<T> Task;

        // The work's result or exception completes the operation.
        internal AsyncTask(Func<T> work)
        {
            try
            {
                Task = System.Threading.Tasks.Task.FromResult(work());
            }
            catch (Exception e)
            {
                Task = System.Threading.Tasks.Task.FromException<T>(e);
            }
        }
    }
}
