// Stand-in for the Windows Runtime interop extensions of System.Runtime.WindowsRuntime (not the real one).
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using global::Windows.Foundation;

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// Casts, so only this stub's own async objects work; the Windows Runtime accepts any.
        /// </summary>
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) => ((AsyncTask<TResult>)source).Task;

        public static TaskAwaiter<TResult> GetAwaiter<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source) =>
            ((AsyncTask<TResult>)(object)source).Task.GetAwaiter();
    }
}
