// Stand-in for SharpDX 4 (not the real library): Direct3D11 resources own real memory. Each resource keeps a
// pinned byte array (all subresources one after another, mip 0 first, row pitch = width x bytes per pixel);
// maps hand out pointers into it, so writes through a DataStream land in the array.
using System;
using System.Runtime.InteropServices;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D11
{
    public abstract class Resource : DeviceChild
    {
        protected Resource(Device device) : base(device)
        {
        }

        internal abstract byte[] Memory { get; }

        /// <summary>Where subresource <paramref name="index"/> lies in <see cref="Memory"/> (size = slice pitch).</summary>
        internal abstract void GetSubresource(int index, out int offset, out int rowPitch, out int size);

        internal IntPtr AddressOf(int offset) => Marshal.UnsafeAddrOfPinnedArrayElement(Memory, offset);

        internal static byte[] Allocate(int size) => GC.AllocateArray<byte>(size, pinned: true);

        public static T FromSwapChain<T>(SwapChain swapChain, int index) where T : ComObject
        {
            return swapChain.GetBackBuffer<T>(index);
        }
    }

    public class Buffer : Resource
    {
        private readonly byte[] _data;

        public Buffer(Device device, int sizeInBytes, ResourceUsage usage, BindFlags bindFlags, CpuAccessFlags accessFlags, ResourceOptionFlags optionFlags, int structureByteStride)
            : base(device)
        {
            _data = Allocate(sizeInBytes);
        }

        /// <summary>A buffer of the data's size holding a copy of it (callers pass sizeInBytes 0).</summary>
        public static Buffer Create<T>(Device device, BindFlags bindFlags, T[] data, int sizeInBytes, ResourceUsage usage,
            CpuAccessFlags accessFlags, ResourceOptionFlags optionFlags, int structureByteStride) where T : struct
        {
            var bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data));
            var buffer = new Buffer(device, bytes.Length, usage, bindFlags, accessFlags, optionFlags, structureByteStride);
            bytes.CopyTo(buffer._data);
            return buffer;
        }

        internal override byte[] Memory => _data;

        internal override void GetSubresource(int index, out int offset, out int rowPitch, out int size)
        {
            offset = 0;
            rowPitch = size = _data.Length;
        }
    }

    public class Texture2D : Resource
    {
        private Texture2DDescription _description;
        private int _bytesPerPixel;
        private int[] _mipOffsets;
        private int _sliceSize;

        /// <summary>Each initial data box fills its subresource row by row (each row clipped to the shorter pitch).</summary>
        public unsafe Texture2D(Device device, Texture2DDescription description, params DataBox[] data) : base(device)
        {
            Layout(description);
            for (var i = 0; i < Math.Min(data.Length, _description.MipLevels * _description.ArraySize); i++)
            {
                if (data[i].DataPointer == IntPtr.Zero) continue;
                GetSubresource(i, out var offset, out var rowPitch, out _);
                var sourcePitch = data[i].RowPitch > 0 ? data[i].RowPitch : rowPitch;
                var rowBytes = Math.Min(rowPitch, sourcePitch);
                for (var y = 0; y < MipHeight(i % _description.MipLevels); y++)
                {
                    new ReadOnlySpan<byte>((byte*)data[i].DataPointer + (long)y * sourcePitch, rowBytes).CopyTo(Data.AsSpan(offset + y * rowPitch, rowBytes));
                }
            }
        }

        public Texture2DDescription Description => _description;

        /// <summary>Stand-in member: the pixel memory (every subresource, mip 0 of slice 0 first). Replaced by ResizeBuffers on back buffers.</summary>
        public byte[] Data { get; private set; }

        internal override byte[] Memory => Data;

        internal override void GetSubresource(int index, out int offset, out int rowPitch, out int size)
        {
            var mip = index % _description.MipLevels;
            offset = index / _description.MipLevels * _sliceSize + _mipOffsets[mip];
            rowPitch = MipWidth(mip) * _bytesPerPixel;
            size = rowPitch * MipHeight(mip);
        }

        /// <summary>Fills mip 0 of slice 0 with one colour, in the format's byte order (B8G8R8A8: BGRA, others: RGBA).</summary>
        internal void Fill(RawColor4 c)
        {
            byte B(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
            var texel = _description.Format == Format.B8G8R8A8_UNorm ? new[] { B(c.B), B(c.G), B(c.R), B(c.A) } : new[] { B(c.R), B(c.G), B(c.B), B(c.A) };
            GetSubresource(0, out var offset, out _, out var size);
            MemoryMarshal.Cast<byte, uint>(Data.AsSpan(offset, size)).Fill(BitConverter.ToUInt32(texel));
        }

        /// <summary>Stand-in: back buffers get new memory of the new size (ResizeBuffers).</summary>
        internal void Resize(int width, int height, Format format)
        {
            var description = _description;
            description.Width = width;
            description.Height = height;
            description.Format = format;
            Layout(description);
        }

        internal int MipWidth(int mip) => Math.Max(1, _description.Width >> mip);

        internal int MipHeight(int mip) => Math.Max(1, _description.Height >> mip);

        private void Layout(Texture2DDescription description)
        {
            _bytesPerPixel = FormatHelper.SizeOfInBytes(description.Format);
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
        public DepthStencilView(Device device, Resource resource, DepthStencilViewDescription description) : base(device, resource)
        {
        }
    }
}
