// Stand-in for the Windows Runtime interop extensions of System.Runtime.WindowsRuntime (not the real one).
using global::Windows.Storage.Streams;

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        // The managed stream behind the Windows Runtime one; they share position and lifetime.
        public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream) => ((IManagedStream)windowsRuntimeStream).Stream;
    }
}
