/*
 * Stores hit data as one bit per 4×4 block of texels, with bits packed eight to a byte in
 * row-major block order. A block is solid when the alpha byte of its top-left texel exceeds 15.
 * The data is either built from raw four-byte texels or taken as a ready bit array. Queries map
 * texel coordinates to blocks in the same way.
 */
using System;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    public class TextureCollisionData : IDisposable
    {
        /// <summary>
        /// With a factor of 4, a 256×256 texture gives 64×64 blocks, which is 4096 bits or 512
        /// bytes.
        /// </summary>
        public const int DownScaleFactor = 4;

        private byte[] Data;

        public TextureCollisionData(int textureWidth, int textureHeight, byte[] textureData) : this(null)
        {
            // Partial blocks count as whole ones: a width of 10 gives ceil(2.5) = 3 columns.
            var collisionMapWidth = (int)Math.Ceiling(textureWidth / (double)DownScaleFactor);
            var collisionMapHeight = (int)Math.Ceiling(textureHeight / (double)DownScaleFactor);
            
            // Bits are rounded up to whole bytes: 3×3 blocks is 9 bits, which takes 2 bytes.
            var collisionBufferSize = (int)Math.Ceiling(collisionMapWidth * collisionMapHeight / (double)8);
            Data = new byte[collisionBufferSize];

            if (textureData != null)
            {
                for (var y = 0; y < collisionMapHeight; y++)
                {
                    var h = y * DownScaleFactor;
                    h = Math.Min(textureHeight - 1, h);

                    var h2 = y * collisionMapWidth;
                    // Assumes tightly packed rows of four bytes per texel, so a row starts at h ×
                    // width × 4.
                    var offsety = h * textureWidth * 4;

                    for (var x = 0; x < collisionMapWidth; x++)
                    {
                        var w = x * DownScaleFactor;
                        w = Math.Min((textureWidth - 1), w);

                        var pos = h2 + x;

                        // Byte 3 of the texel is read as alpha; only values of 16 and above mark
                        // the block solid.
                        if (textureData[offsety + (w * 4) + 3] > 15)
                            SetCollisionBit(pos);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the array as it is, so it must use the same bit layout and block size that the
        /// width and height passed to queries imply.
        /// </summary>
        public TextureCollisionData(byte[] data)
        {
            Data = data;
        }

        private void SetCollisionBit(int bit)
        {
            // Bit 13 maps to byte 1, bit 5, mask 0x20.
            var byteOffset = bit >> 3;
            var bitOffset = (byte)(bit - (byteOffset << 3));
            var bitValue = (byte)(1 << bitOffset);
            
            Data[byteOffset] |= bitValue;
        }

        private bool CheckCollisionBit(int bit)
        {
            var byteOffset = bit >> 3;
            var bitOffset = (byte)(bit - (byteOffset << 3));
            var bitValue = (byte)(1 << bitOffset);
            
            return (Data[byteOffset] & bitValue) == bitValue;
        }

        /// <summary>
        /// The width and height must match those used to build the data. For a 10×10 texture, texel
        /// (9, 5) falls in block (2, 1), which is bit 1×3+2 = 5.
        /// </summary>
        public bool CheckCollisionBit(int x, int y, int width, int height)
        {
            if (x < 0 || x >= width || y < 0 || y >= height)
                return false;

            var collisionMapWidth = (int)Math.Ceiling(width / (double)DownScaleFactor);
            var collisionMapHeight = (int)Math.Ceiling(height / (double)DownScaleFactor);

            var collisionMapX = Math.Min(x / DownScaleFactor, collisionMapWidth - 1);
            var collisionMapY = Math.Min(y / DownScaleFactor, collisionMapHeight - 1);

            var bit = (collisionMapY * collisionMapWidth) + collisionMapX;
            return CheckCollisionBit(bit);
        }

        public void Dispose()
        {
            Data = null;
        }
    }
}
