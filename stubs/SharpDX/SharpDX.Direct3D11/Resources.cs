// Stand-in for SharpDX 4 (not the real library): Direct3D11 resources own real memory. Each resource keeps a
// pinned byte array (all subresources one after another, mip 0 first, row pitch = width x bytes per pixel);
// maps hand out pointers into it, so writes through a DataStream land in the array.
using System;
using System.Runtime.InteropServices;
using SharpDX.DXGI;

namespace SharpDX.Direct3D11
{
    public abstract class Resource : DeviceChild
    {
        protected Resource()
        {
        }

        protected Resource(Device device) : base(device)
        {
        }

        internal abstract byte[] Memory { get; }

        internal abstract ResourceUsage ResourceUsage { get; }

        /// <summary>Where subresource <paramref name="index"/> lies in <see cref="Memory"/>.</summary>
        internal abstract void GetSubresource(int index, out int offset, out int rowPitch, out int slicePitch, out int size);

        /// <summary>Rows of subresource <paramref name="index"/> (1 for buffers).</summary>
        internal virtual int RowCount(int index) => 1;

        internal IntPtr AddressOf(int offset) => Memory.Length == 0 ? IntPtr.Zero : Marshal.UnsafeAddrOfPinnedArrayElement(Memory, offset);

        internal static byte[] Allocate(int size) => GC.AllocateArray<byte>(size, pinned: true);

        /// <summary>Copies rows of source memory into a subresource (each row clipped to the shorter pitch).</summary>
        internal unsafe void WriteSubresource(int index, IntPtr source, int sourceRowPitch, int sourceSize)
        {
            GetSubresource(index, out var offset, out var rowPitch, out _, out var size);
            var rows = RowCount(index);
            if (sourceRowPitch <= 0 || rows == 1)
            {
                var n = Math.Min(size, sourceSize);
                new ReadOnlySpan<byte>((void*)source, n).CopyTo(new Span<byte>(Memory, offset, n));
                return;
            }
            var rowBytes = Math.Min(rowPitch, sourceRowPitch);
            for (var y = 0; y < rows && (long)y * sourceRowPitch + rowBytes <= sourceSize; y++)
            {
                new ReadOnlySpan<byte>((byte*)source + (long)y * sourceRowPitch, rowBytes).CopyTo(new Span<byte>(Memory, offset + y * rowPitch, rowBytes));
            }
        }

        public static T FromSwapChain<T>(SwapChain swapChain, int index) where T : ComObject
        {
            return swapChain.GetBackBuffer<T>(index);
        }
    }

    public class Buffer : Resource
    {
        private readonly byte[] _data;

        public Buffer(Device device, int sizeInBytes, ResourceUsage usage, BindFlags bindFlags, CpuAccessFlags accessFlags, ResourceOptionFlags optionFlags, int structureByteStride)
            : this(device, new BufferDescription(sizeInBytes, usage, bindFlags, accessFlags, optionFlags, structureByteStride))
        {
        }

        public Buffer(Device device, BufferDescription description) : base(device)
        {
            Description = description;
            _data = Allocate(description.SizeInBytes);
        }

        public static Buffer Create<T>(Device device, BindFlags bindFlags, T[] data, int sizeInBytes = 0, ResourceUsage usage = ResourceUsage.Default,
            CpuAccessFlags accessFlags = CpuAccessFlags.None, ResourceOptionFlags optionFlags = ResourceOptionFlags.None, int structureByteStride = 0) where T : struct
        {
            var bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data));
            var buffer = new Buffer(device, sizeInBytes == 0 ? bytes.Length : sizeInBytes, usage, bindFlags, accessFlags, optionFlags, structureByteStride);
            bytes.Slice(0, Math.Min(bytes.Length, buffer._data.Length)).CopyTo(buffer._data);
            return buffer;
        }

        public BufferDescription Description { get; }

        /// <summary>Stand-in member: the buffer's memory.</summary>
        public byte[] Data => _data;

        internal override byte[] Memory => _data;

        internal override ResourceUsage ResourceUsage => Description.Usage;

        internal override void GetSubresource(int index, out int offset, out int rowPitch, out int slicePitch, out int size)
        {
            offset = 0;
            rowPitch = slicePitch = size = _data.Length;
        }
    }

    public class Texture2D : Resource
    {
        private Texture2DDescription _description;
        private int _bytesPerPixel;
        private int[] _mipOffsets;
        private int _sliceSize;

        public Texture2D(Device device, Texture2DDescription description) : this(device, description, (DataBox[])null)
        {
        }

        public Texture2D(Device device, Texture2DDescription description, params DataBox[] data) : base(device)
        {
            Layout(description);
            for (var i = 0; data != null && i < Math.Min(data.Length, SubresourceCount); i++)
            {
                if (data[i].DataPointer == IntPtr.Zero) continue;
                var pitch = data[i].RowPitch > 0 ? data[i].RowPitch : RowPitchOf(i);
                WriteSubresource(i, data[i].DataPointer, pitch, pitch * RowCount(i));
            }
        }

        public Texture2D(Device device, Texture2DDescription description, params DataRectangle[] data)
            : this(device, description, Array.ConvertAll(data ?? new DataRectangle[0], r => new DataBox(r.DataPointer, r.Pitch, 0)))
        {
        }

        public Texture2DDescription Description => _description;

        /// <summary>Stand-in member: the pixel memory (every subresource, mip 0 of slice 0 first). Replaced by ResizeBuffers on back buffers.</summary>
        public byte[] Data { get; private set; }

        /// <summary>Stand-in member: bytes per row of mip 0 (width x bytes per pixel).</summary>
        public int RowPitch => Description.Width * _bytesPerPixel;

        internal int SubresourceCount => _description.MipLevels * _description.ArraySize;

        internal override byte[] Memory => Data;

        internal override ResourceUsage ResourceUsage => _description.Usage;

        internal override void GetSubresource(int index, out int offset, out int rowPitch, out int slicePitch, out int size)
        {
            var mip = index % _description.MipLevels;
            var slice = index / _description.MipLevels;
            offset = slice * _sliceSize + _mipOffsets[mip];
            rowPitch = RowPitchOf(mip);
            slicePitch = size = rowPitch * MipHeight(mip);
        }

        internal override int RowCount(int index) => MipHeight(index % _description.MipLevels);

        /// <summary>Stand-in: back buffers get new memory of the new size (ResizeBuffers).</summary>
        internal void Resize(int width, int height, Format format)
        {
            var description = _description;
            description.Width = width;
            description.Height = height;
            if (format != Format.Unknown) description.Format = format;
            Layout(description);
        }

        internal int MipWidth(int mip) => Math.Max(1, _description.Width >> mip);

        internal int MipHeight(int mip) => Math.Max(1, _description.Height >> mip);

        private int RowPitchOf(int index) => MipWidth(index % _description.MipLevels) * _bytesPerPixel;

        private void Layout(Texture2DDescription description)
        {
            _bytesPerPixel = FormatHelper.SizeOfInBytes(description.Format);
            if (_bytesPerPixel == 0) throw new NotSupportedException("The Direct3D11 stand-in has no pixel size for texture format " + description.Format + ".");
            if (description.MipLevels == 0)
            {
                description.MipLevels = 1;
                while ((Math.Max(description.Width, description.Height) >> description.MipLevels) > 0) description.MipLevels++;
            }
            description.ArraySize = Math.Max(1, description.ArraySize);
            _description = description;
            _mipOffsets = new int[description.MipLevels];
            _sliceSize = 0;
            for (var mip = 0; mip < description.MipLevels; mip++)
            {
                _mipOffsets[mip] = _sliceSize;
                _sliceSize += MipWidth(mip) * _bytesPerPixel * MipHeight(mip);
            }
            Data = Allocate(_sliceSize * description.ArraySize);
        }
    }

    public class ResourceView : DeviceChild
    {
        protected ResourceView(Device device, Resource resource) : base(device)
        {
            Resource = resource;
        }

        /// <summary>The resource this view shows.</summary>
        public Resource Resource { get; }
    }

    public class RenderTargetView : ResourceView
    {
        public RenderTargetView(Device device, Resource resource) : base(device, resource)
        {
        }
    }

    public class ShaderResourceView : ResourceView
    {
        public ShaderResourceView(Device device, Resource resource) : base(device, resource)
        {
        }
    }

    public class DepthStencilView : ResourceView
    {
        public DepthStencilView(Device device, Resource resource) : this(device, resource, new DepthStencilViewDescription { Dimension = DepthStencilViewDimension.Texture2D })
        {
        }

        public DepthStencilView(Device device, Resource resource, DepthStencilViewDescription description) : base(device, resource)
        {
            Description = description;
        }

        public DepthStencilViewDescription Description { get; }
    }
}
