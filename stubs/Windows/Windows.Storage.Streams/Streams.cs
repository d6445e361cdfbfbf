// Stand-in for the Windows Runtime (not the real one): Windows.Storage.Streams over managed streams and arrays.
using System;
using System.IO;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }
        uint Length { get; set; }
    }

    public interface IInputStream : IDisposable
    {
    }

    public interface IOutputStream : IDisposable
    {
        IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer);
    }

    public interface IRandomAccessStream : IInputStream, IOutputStream
    {
        ulong Size { get; }
        ulong Position { get; }
        void Seek(ulong position);
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
        string ContentType { get; }
    }

    public sealed class InMemoryRandomAccessStream : IRandomAccessStream, IManagedStream
    {
        private readonly ManagedRandomAccessStream _inner = new ManagedRandomAccessStream(new MemoryStream(), "");

        Stream IManagedStream.Stream => _inner.Stream;
        public ulong Size => _inner.Size;
        public ulong Position => _inner.Position;
        public void Seek(ulong position) => _inner.Seek(position);
        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer) => _inner.WriteAsync(buffer);
        public void Dispose() => _inner.Dispose();
    }

    internal interface IManagedStream
    {
        Stream Stream { get; }
    }

    internal sealed class ManagedRandomAccessStream : IRandomAccessStreamWithContentType, IManagedStream
    {
        internal ManagedRandomAccessStream(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; }
        public string ContentType { get; }
        public ulong Size => (ulong)Stream.Length;
        public ulong Position => (ulong)Stream.Position;

        public void Seek(ulong position)
        {
            Stream.Position = (long)position;
        }

        // Writes the buffer's bytes at the current position; the operation's result is the count written.
        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer)
        {
            var array = (ArrayBuffer)buffer;
            return AsyncTask.Of(() =>
            {
                Stream.Write(array.Data, 0, (int)array.Length);
                return array.Length;
            });
        }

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
            Length = (uint)data.Length;
        }

        public uint Capacity => (uint)Data.Length;
        public uint Length { get; set; }
    }
}
