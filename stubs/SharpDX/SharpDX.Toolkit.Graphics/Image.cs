// Stand-in for SharpDX 4 Toolkit (not the real library): a CPU image of 2D pixel buffers. Load decodes PNG,
// JPEG and BMP through StbImageSharp and uncompressed 32-bit DDS itself, always to R8G8B8A8_UNorm; any
// other format throws NotSupportedException naming it. Pixels live in one pinned array: each array slice
// holds its mip levels one after another, rows packed (RowStride = width x bytes per pixel).
using System;
using System.IO;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using SharpDX.DXGI;
using StbImageSharp;

namespace SharpDX.Toolkit.Graphics
{
    public enum TextureDimension
    {
        Texture2D = 1,
    }

    public struct ImageDescription
    {
        public TextureDimension Dimension;
        public int Width;
        public int Height;
        public int Depth;
        public int ArraySize;
        public int MipLevels;
        public Format Format;
    }

    public class MipMapDescription
    {
        public int HeightPacked;
        public int Depth;
        public int RowStride;
        public int DepthStride;
        public int MipmapSize;
    }

    public class PixelBuffer
    {
        internal PixelBuffer(IntPtr dataPointer, int bufferStride)
        {
            DataPointer = dataPointer;
            BufferStride = bufferStride;
        }

        public IntPtr DataPointer { get; }

        public int BufferStride { get; }

        /// <summary>A copy of the pixels.</summary>
        public unsafe T[] GetPixels<T>() where T : struct
        {
            return MemoryMarshal.Cast<byte, T>(new ReadOnlySpan<byte>((void*)DataPointer, BufferStride)).ToArray();
        }
    }

    public class PixelBufferArray
    {
        private readonly Image _image;

        internal PixelBufferArray(Image image)
        {
            _image = image;
        }

        public PixelBuffer this[int arrayIndex, int mipmap] => _image.GetPixelBuffer(arrayIndex, 0, mipmap);
    }

    public sealed class Image : IDisposable
    {
        private readonly MipMapDescription[] _mips;
        private readonly PixelBuffer[] _buffers;
        private byte[] _pixels;

        private Image(ImageDescription description)
        {
            var pixelSize = FormatHelper.SizeOfInBytes(description.Format);
            Description = description;
            _mips = new MipMapDescription[description.MipLevels];
            var sliceSize = 0;
            for (var mip = 0; mip < _mips.Length; mip++)
            {
                var rowStride = Math.Max(1, description.Width >> mip) * pixelSize;
                var height = Math.Max(1, description.Height >> mip);
                _mips[mip] = new MipMapDescription { HeightPacked = height, Depth = 1, RowStride = rowStride, DepthStride = rowStride * height, MipmapSize = rowStride * height };
                sliceSize += rowStride * height;
            }

            _pixels = GC.AllocateArray<byte>(sliceSize * description.ArraySize, pinned: true);
            var address = Marshal.UnsafeAddrOfPinnedArrayElement(_pixels, 0);
            _buffers = new PixelBuffer[description.ArraySize * _mips.Length];
            var offset = 0;
            for (var i = 0; i < _buffers.Length; i++)
            {
                var size = _mips[i % _mips.Length].MipmapSize;
                _buffers[i] = new PixelBuffer(address + offset, size);
                offset += size;
            }
            PixelBuffer = new PixelBufferArray(this);
        }

        public ImageDescription Description { get; }

        public PixelBufferArray PixelBuffer { get; }

        public static Image New(ImageDescription description)
        {
            return new Image(description);
        }

        public static Image Load(Stream imageStream)
        {
            var data = new MemoryStream();
            imageStream.CopyTo(data);
            var bytes = data.ToArray();

            if (StartsWith(bytes, "DDS "))
            {
                return LoadDds(bytes);
            }
            if (StartsWith(bytes, "\x89PNG") || StartsWith(bytes, "\xFF\xD8\xFF") || StartsWith(bytes, "BM"))
            {
                var decoded = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
                var image = New2D(decoded.Width, decoded.Height, 1);
                decoded.Data.CopyTo(image._pixels, 0);
                return image;
            }
            throw new NotSupportedException("Image format " + NameOf(bytes) + " is not supported (PNG, JPEG, BMP and uncompressed 32-bit DDS are)");
        }

        public PixelBuffer GetPixelBuffer(int arrayIndex, int zIndex, int mipmap)
        {
            // zIndex is ignored in this stub; in the Toolkit it selects a depth slice of a volume
            // image.
            return _buffers[arrayIndex * _mips.Length + mipmap];
        }

        public MipMapDescription GetMipMapDescription(int mipmap)
        {
            return _mips[mipmap];
        }

        /// <summary>One box per subresource (array slice major, mip minor), over this image's memory.</summary>
        public DataBox[] ToDataBox()
        {
            var boxes = new DataBox[_buffers.Length];
            for (var i = 0; i < boxes.Length; i++)
            {
                var mip = _mips[i % _mips.Length];
                boxes[i] = new DataBox(_buffers[i].DataPointer, mip.RowStride, mip.DepthStride);
            }
            return boxes;
        }

        public void Dispose()
        {
            _pixels = null;
        }

        private static Image New2D(int width, int height, int mipLevels)
        {
            return New(new ImageDescription
            {
                Dimension = TextureDimension.Texture2D,
                Width = width,
                Height = height,
                Depth = 1,
                ArraySize = 1,
                MipLevels = mipLevels,
                Format = Format.R8G8B8A8_UNorm,
            });
        }

        // The 128-byte header: flags at 8, height at 12, width at 16, mip count at 28; pixel format flags at 80,
        // FourCC at 84, bit count at 88, R/G/B/A masks at 92..104; caps2 at 112. The mip chain follows it.
        private static Image LoadDds(byte[] data)
        {
            int At(int offset) => BitConverter.ToInt32(data, offset);
            var formatFlags = At(80);
            var bits = At(88);
            uint[] masks = { (uint)At(92), (uint)At(96), (uint)At(100), (uint)At(104) };
            // A DX10 extended header is also marked by this FourCC flag, so such files are refused
            // here, while the Toolkit reads them.
            if ((formatFlags & 0x4) != 0)
            {
                throw new NotSupportedException("Image format DDS with FourCC '" + Encoding.ASCII.GetString(data, 84, 4) + "' is not supported (only uncompressed 32-bit DDS)");
            }
            if ((formatFlags & 0x40) == 0 || bits != 32 || BitOperations.PopCount(masks[0] | masks[1] | masks[2]) != 24)
            {
                throw new NotSupportedException($"Image format DDS with {bits}-bit pixels, masks {masks[0]:X8}/{masks[1]:X8}/{masks[2]:X8} is not supported (only 8-bit RGB(A) channels)");
            }
            if ((At(112) & 0x200200) != 0)
            {
                throw new NotSupportedException("Image format DDS cube map or volume texture is not supported");
            }
            if ((formatFlags & 0x1) == 0)
            {
                masks[3] = 0;
            }

            // Every accepted pixel layout is converted to R8G8B8A8_UNorm in this stub, whereas the
            // Toolkit keeps a matching DXGI format such as B8G8R8A8_UNorm.
            var image = New2D(At(16), At(12), (At(8) & 0x20000) != 0 ? Math.Max(1, At(28)) : 1);
            var pixels = image._pixels;
            for (var i = 0; i < pixels.Length; i += 4)
            {
                var pixel = BitConverter.ToUInt32(data, 128 + i);
                for (var c = 0; c < 4; c++)
                {
                    pixels[i + c] = masks[c] == 0 ? (byte)255 : (byte)((pixel & masks[c]) >> BitOperations.TrailingZeroCount(masks[c]));
                }
            }
            return image;
        }

        private static bool StartsWith(byte[] data, string magic)
        {
            if (data.Length < magic.Length)
            {
                return false;
            }
            for (var i = 0; i < magic.Length; i++)
            {
                if (data[i] != magic[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static string NameOf(byte[] data)
        {
            if (StartsWith(data, "GIF8")) return "GIF";
            if (StartsWith(data, "II\xBC")) return "JPEG XR";
            if (StartsWith(data, "II*\0") || StartsWith(data, "MM\0*")) return "TIFF";
            if (data.Length >= 12 && Encoding.ASCII.GetString(data, 8, 4) == "WEBP") return "WebP";
            return "unknown (first bytes " + BitConverter.ToString(data, 0, Math.Min(4, data.Length)) + ")";
        }
    }
}
