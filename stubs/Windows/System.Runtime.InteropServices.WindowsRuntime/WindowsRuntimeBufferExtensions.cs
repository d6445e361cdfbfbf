// Stand-in for the Windows Runtime interop extensions of System.Runtime.WindowsRuntime (not the real one).
using global::Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        // The buffer is a view of the array, not a copy.
        public static IBuffer AsBuffer(this byte[] source) => new ArrayBuffer(source);
    }
}
