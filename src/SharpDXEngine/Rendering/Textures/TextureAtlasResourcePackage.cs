/*
 * Wraps packed atlas frame data for the resource system and exposes it only through the
 * ITextureAtlasData interface.
 */
namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    public class TextureAtlasResourcePackage
    {
        public ITextureAtlasData Data { get; private set; }

        public TextureAtlasResourcePackage(PackedTextureAtlasData data)
        {
            Data = data;
        }
    }
}
