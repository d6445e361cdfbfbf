using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    /// <summary>
    /// A grid of equal frames of FrameWidth x FrameHeight pixels, numbered row by row from the top left.
    /// The frames exist once the texture size is known (SetTextureDimensions).
    /// </summary>
    public class UniformTextureAtlasData : ITextureAtlasData
    {
        private int _columns;

        public int FrameWidth { get; }

        public int FrameHeight { get; }

        public int FrameCount { get; private set; }

        public UniformTextureAtlasData(int frameWidth, int frameHeight)
        {
            FrameWidth = frameWidth;
            FrameHeight = frameHeight;
        }

        public void SetTextureDimensions(int width, int height)
        {
            _columns = width / FrameWidth;
            FrameCount = _columns * (height / FrameHeight);
        }

        public Rectangle GetFrame(int index)
        {
            return new Rectangle(index % _columns * FrameWidth, index / _columns * FrameHeight, FrameWidth, FrameHeight);
        }
    }
}
