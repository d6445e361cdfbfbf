// Stand-in for SharpDX 4 (not the real library): DataStream and the data pointer structs over raw memory.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SharpDX
{
    /// <summary>A stream over unmanaged (or pinned managed) memory.</summary>
    public unsafe class DataStream : Stream
    {
        private byte* _buffer;
        private readonly long _size;
        private long _position;
        private readonly bool _canRead;
        private readonly bool _canWrite;
        private GCHandle _handle;
        private IntPtr _owned;

        public DataStream(IntPtr userBuffer, long sizeInBytes, bool canRead, bool canWrite)
        {
            _buffer = (byte*)userBuffer;
            _size = sizeInBytes;
            _canRead = canRead;
            _canWrite = canWrite;
        }

        public DataStream(DataPointer dataPointer) : this(dataPointer.Pointer, dataPointer.Size, true, true)
        {
        }

        public DataStream(int sizeInBytes, bool canRead, bool canWrite)
            : this(Marshal.AllocHGlobal(Math.Max(sizeInBytes, 1)), sizeInBytes, canRead, canWrite)
        {
            _owned = (IntPtr)_buffer;
            new Span<byte>(_buffer, sizeInBytes).Clear();
        }

        private DataStream(GCHandle handle, long offset, long sizeInBytes, bool canRead, bool canWrite)
            : this(handle.AddrOfPinnedObject() + (nint)offset, sizeInBytes, canRead, canWrite)
        {
            _handle = handle;
        }

        /// <summary>A stream over the array itself (pinned until Dispose): writes land in the array.</summary>
        public static DataStream Create<T>(T[] userBuffer, bool canRead, bool canWrite, int index = 0, bool pinBuffer = true) where T : struct
        {
            var size = Unsafe.SizeOf<T>();
            var handle = GCHandle.Alloc(userBuffer, GCHandleType.Pinned);
            return new DataStream(handle, (long)index * size, (long)(userBuffer.Length - index) * size, canRead, canWrite);
        }

        public IntPtr DataPointer => (IntPtr)_buffer;

        public IntPtr PositionPointer => (IntPtr)(_buffer + _position);

        public long RemainingLength => _size - _position;

        public override bool CanRead => _canRead;

        public override bool CanSeek => true;

        public override bool CanWrite => _canWrite;

        public override long Length => _size;

        public override long Position
        {
            get => _position;
            set => Seek(value, SeekOrigin.Begin);
        }

        public T Read<T>() where T : struct
        {
            var size = Unsafe.SizeOf<T>();
            CheckRange(size, _canRead);
            var value = Unsafe.ReadUnaligned<T>(_buffer + _position);
            _position += size;
            return value;
        }

        public T[] ReadRange<T>(int count) where T : struct
        {
            var result = new T[count];
            ReadRange(result, 0, count);
            return result;
        }

        public int ReadRange<T>(T[] buffer, int offset, int count) where T : struct
        {
            var bytes = MemoryMarshal.AsBytes(new Span<T>(buffer, offset, count));
            CheckRange(bytes.Length, _canRead);
            new ReadOnlySpan<byte>(_buffer + _position, bytes.Length).CopyTo(bytes);
            _position += bytes.Length;
            return count;
        }

        public void Write<T>(T value) where T : struct
        {
            var size = Unsafe.SizeOf<T>();
            CheckRange(size, _canWrite);
            Unsafe.WriteUnaligned(_buffer + _position, value);
            _position += size;
        }

        public void WriteRange<T>(T[] data) where T : struct
        {
            WriteRange(data, 0, data.Length);
        }

        public void WriteRange<T>(T[] data, int offset, int count) where T : struct
        {
            var bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, offset, count));
            CheckRange(bytes.Length, _canWrite);
            bytes.CopyTo(new Span<byte>(_buffer + _position, bytes.Length));
            _position += bytes.Length;
        }

        public void WriteRange(IntPtr source, long count)
        {
            CheckRange(count, _canWrite);
            System.Buffer.MemoryCopy((void*)source, _buffer + _position, count, count);
            _position += count;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!_canRead) throw new NotSupportedException("Stream is not readable.");
            var n = (int)Math.Min(count, _size - _position);
            if (n <= 0) return 0;
            new ReadOnlySpan<byte>(_buffer + _position, n).CopyTo(new Span<byte>(buffer, offset, n));
            _position += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckRange(count, _canWrite);
            new ReadOnlySpan<byte>(buffer, offset, count).CopyTo(new Span<byte>(_buffer + _position, count));
            _position += count;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            var target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : _size + offset;
            if (target < 0 || target > _size) throw new InvalidOperationException("Cannot seek outside the stream (position " + target + ", length " + _size + ").");
            _position = target;
            return _position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("A DataStream has a fixed length.");
        }

        public override void Flush()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (_handle.IsAllocated) _handle.Free();
            if (_owned != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_owned);
                _owned = IntPtr.Zero;
            }
            _buffer = null;
            base.Dispose(disposing);
        }

        private void CheckRange(long count, bool allowed)
        {
            if (!allowed) throw new NotSupportedException("Stream does not support this access.");
            if (_buffer == null) throw new ObjectDisposedException(nameof(DataStream));
            if (_position + count > _size) throw new EndOfStreamException("DataStream: " + count + " bytes at position " + _position + " exceed length " + _size + ".");
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DataBox
    {
        public IntPtr DataPointer;
        public int RowPitch;
        public int SlicePitch;

        public DataBox(IntPtr datapointer, int rowPitch, int slicePitch)
        {
            DataPointer = datapointer;
            RowPitch = rowPitch;
            SlicePitch = slicePitch;
        }

        public DataBox(IntPtr dataPointer) : this(dataPointer, 0, 0)
        {
        }

        public bool IsEmpty => DataPointer == IntPtr.Zero && RowPitch == 0 && SlicePitch == 0;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DataRectangle
    {
        public IntPtr DataPointer;
        public int Pitch;

        public DataRectangle(IntPtr dataPointer, int pitch)
        {
            DataPointer = dataPointer;
            Pitch = pitch;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DataPointer
    {
        public IntPtr Pointer;
        public int Size;

        public DataPointer(IntPtr pointer, int size)
        {
            Pointer = pointer;
            Size = size;
        }
    }

    public static unsafe class Utilities
    {
        public static int SizeOf<T>() where T : struct => Unsafe.SizeOf<T>();

        public static int SizeOf<T>(T[] array) where T : struct => array == null ? 0 : array.Length * Unsafe.SizeOf<T>();

        public static void CopyMemory(IntPtr dest, IntPtr src, int sizeInBytesToCopy)
        {
            System.Buffer.MemoryCopy((void*)src, (void*)dest, sizeInBytesToCopy, sizeInBytesToCopy);
        }
    }
}
