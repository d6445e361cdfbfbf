using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using SharpDX.Direct3D11;
using System.Diagnostics.CodeAnalysis;

namespace Torrarex.SharpDXEngine.Rendering.Materials
{
    /// <summary>
    /// Represents an internal implementation of a material.
    /// </summary>
    public interface IMaterialImplementation : IMaterial
    {
        IShaderEffect Effect
        {
            get;
        }

        /// <returns>true if Effect should be applied, false otherwise (for instance if diffuse texture isn't loaded?)</returns>
        bool PrepareDraw(IRenderer renderer, ShaderTechnique technique, RenderContext context);
    }
}
