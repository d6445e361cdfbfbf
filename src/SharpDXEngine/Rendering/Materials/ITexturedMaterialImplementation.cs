/*
 * Adds to the material implementation contract the texture package and the Direct3D 11 shader
 * resource view that a textured material exposes.
 */
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.SharpDXEngine.Rendering.Textures;
using SharpDX;
using SharpDX.Direct3D11;
using System.Diagnostics.CodeAnalysis;

namespace Torrarex.SharpDXEngine.Rendering.Materials
{
    public interface ITexturedMaterialImplementation : IMaterialImplementation, GameEngine.Rendering.ITexturedMaterial
    {
        Texture2DResourcePackage TexturePkg
        {
            get;
        }

        /// <summary>
        /// The view through which shaders read this material's texture.
        /// </summary>
        ShaderResourceView ShaderResourceView
        {
            get;
        }
    }
}
