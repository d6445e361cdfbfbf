// Stand-in for SharpDX 4 (not the real library): DataStream and the data pointer structs over raw memory.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SharpDX
{
    /// <summary>Reads and writes values over raw memory: memory of a resource, or zeroed memory of its own.</summary>
    public unsafe class DataStream : DisposeBase
    {
        private byte* _buffer;
        private byte[] _owned;

        /// <summary>
        /// Unlike SharpDX, where DataStream derives from System.IO.Stream and its public
        /// constructors also take canRead and canWrite flags, this class is not a Stream, and its
        /// constructors are internal and take no such flags.
        /// </summary>
        internal DataStream(IntPtr buffer, long sizeInBytes)
        {
            _buffer = (byte*)buffer;
            Length = sizeInBytes;
        }

        internal DataStream(int sizeInBytes)
        {
            _owned = GC.AllocateArray<byte>(Math.Max(sizeInBytes, 1), pinned: true);
            _buffer = (byte*)Marshal.UnsafeAddrOfPinnedArrayElement(_owned, 0);
            Length = sizeInBytes;
        }

        public IntPtr DataPointer => (IntPtr)_buffer;

        public long Length { get; }

        public long Position { get; set; }

        public T Read<T>() where T : struct
        {
            var size = Unsafe.SizeOf<T>();
            CheckRange(size);
            var value = Unsafe.ReadUnaligned<T>(_buffer + Position);
            Position += size;
            return value;
        }

        public void Write<T>(T value) where T : struct
        {
            var size = Unsafe.SizeOf<T>();
            CheckRange(size);
            Unsafe.WriteUnaligned(_buffer + Position, value);
            Position += size;
        }

        public void WriteRange<T>(T[] data, int offset, int count) where T : struct
        {
            var bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, offset, count));
            CheckRange(bytes.Length);
            bytes.CopyTo(new Span<byte>(_buffer + Position, bytes.Length));
            Position += bytes.Length;
        }

        protected override void Dispose(bool disposing)
        {
            _buffer = null;
            _owned = null;
        }

        private void CheckRange(long count)
        {
            if (_buffer == null) throw new ObjectDisposedException(nameof(DataStream));
            if (Position + count > Length) throw new EndOfStreamException("DataStream: " + count + " bytes at position " + Position + " exceed length " + Length + ".");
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

        public static void CopyMemory(IntPtr dest, IntPtr src, int sizeInBytesToCopy)
        {
            System.Buffer.MemoryCopy((void*)src, (void*)dest, sizeInBytesToCopy, sizeInBytesToCopy);
        }
    }
}
