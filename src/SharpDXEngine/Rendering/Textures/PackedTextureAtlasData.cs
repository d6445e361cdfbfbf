using System.Collections.Generic;
using System.IO;
using System.Text;
using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    /// <summary>
    /// Frames listed one by one. Binary layout of an .atlas file (little-endian):
    /// uint16 frameCount, then frameCount times { uint16 X, uint16 Y, uint16 Width, uint16 Height } in texture pixels.
    /// Example: 01 00 | 00 00 00 00 20 00 10 00 is one frame at (0,0) of 32x16.
    /// </summary>
    public class PackedTextureAtlasData : ITextureAtlasData
    {
        public List<Rectangle> Frames { get; } = new List<Rectangle>();

        public int FrameCount => Frames.Count;

        public Rectangle GetFrame(int index)
        {
            return Frames[index];
        }

        public void DeserializeBinary(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                var frameCount = reader.ReadUInt16();
                for (var i = 0; i < frameCount; i++)
                    Frames.Add(new Rectangle(reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16()));
            }
        }
    }
}
