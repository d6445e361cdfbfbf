using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    /// <summary>
    /// The frames of a texture atlas, as rectangles in texture pixels.
    /// </summary>
    public interface ITextureAtlasData
    {
        int FrameCount { get; }

        Rectangle GetFrame(int index);
    }
}
