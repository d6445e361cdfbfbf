// Stand-in for the Windows Runtime (not the real one): Windows.Storage.Streams over managed streams and arrays.
using System;
using System.IO;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    public interface IInputStream : IDisposable
    {
    }

    public interface IRandomAccessStream : IInputStream
    {
        void Seek(ulong position);
        IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer);
    }

    internal interface IManagedStream
    {
        Stream Stream { get; }
    }

    public sealed class InMemoryRandomAccessStream : IRandomAccessStream, IManagedStream
    {
        private readonly MemoryStream _stream = new MemoryStream();

        Stream IManagedStream.Stream => _stream;

        public void Seek(ulong position)
        {
            _stream.Position = (long)position;
        }

        // Writes the buffer's bytes at the current position; the operation's result is the count written.
        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer) => new AsyncTask<uint>(() =>
        {
            // Only this stub's ArrayBuffer is accepted, and any other IBuffer fails the cast; the
            // Windows Runtime writes any IBuffer's bytes.
            var data = ((ArrayBuffer)buffer).Data;
            _stream.Write(data, 0, data.Length);
            return (uint)data.Length;
        });

        public void Dispose()
        {
            _stream.Dispose();
        }
    }

    internal sealed class InputStream : IInputStream, IManagedStream
    {
        internal InputStream(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }

    internal sealed class ArrayBuffer : IBuffer
    {
        internal readonly byte[] Data;

        internal ArrayBuffer(byte[] data)
        {
            Data = data;
        }
    }
}
