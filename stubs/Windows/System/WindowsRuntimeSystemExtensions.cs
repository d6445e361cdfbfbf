// Stand-in for the Windows Runtime interop extensions of System.Runtime.WindowsRuntime (not the real one).
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using global::Windows.Foundation;

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task AsTask(this IAsyncAction source) => ((AsyncTask)source).Task;

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) => ((AsyncTask<TResult>)source).Task;

        public static Task<TResult> AsTask<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source) =>
            ((AsyncTask<TResult>)(object)source).Task;

        public static TaskAwaiter GetAwaiter(this IAsyncAction source) => source.AsTask().GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => source.AsTask().GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source) =>
            source.AsTask().GetAwaiter();
    }
}
