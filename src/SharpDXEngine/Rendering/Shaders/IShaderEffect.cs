using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    /// <summary>
    /// Represents an ShaderCollection object.
    /// Shader(s) represent a vertex/geometry/fragment shader programs that run on a modern GPUs programmable render pipeline.
    /// </summary>
    public interface IShaderEffect : IEffect, IDisposable
    {
        ShaderResourcePackage GetVertexShader(ShaderTechnique technique);
        ShaderResourcePackage GetPixelShader(ShaderTechnique technique);

        /// <summary>
        /// Prepares the Effect to be drawn using the given render technique/parameters.
        /// </summary>
        /// <param name="renderer">parameters render parameters for the item being drawn/operated on.</param>
        /// <param name="technique">The render technique that should be used.</param>
        /// <param name="context">The direct X device and related resources to prepare this item to be drawn to.</param>
        bool Apply(IRenderer renderer, IMaterial material, ShaderTechnique technique, RenderContext context);
        bool ApplyInstances(List<IRenderer> renderers, List<IMaterial> materials, ShaderTechnique technique, RenderContext context);
    }
}
