/*
 * Supplies per-object constants for an untextured, colored draw. It loads one vertex and pixel
 * shader pair as the default technique. On each draw it copies the material's color, brightness
 * and alpha, a 2D depth and the renderer's transform into a BasicConstantsPerObject block. The
 * per-instance hook does nothing.
 */
using System;
using System.Threading.Tasks;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Renderers;

namespace Torrarex.SharpDXEngine.Rendering.Shaders.Builtin
{
    public class ColoredEffect : ShaderEffect<BasicConstantsPerObject, InstancingNotSupported>
    {
        public ColoredEffect() : base(
            ConstantBufferBinding.VertexShader,
            ConstantBufferBinding.All,
            ConstantBufferBinding.None)
        { }

        protected override async Task LoadAsyncInternal()
        {
            await this.InitializeTechniqueAsync(
                ShaderTechnique.Default,
                @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\Colored_VS.fxo",
                @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\Colored_PS.fxo");
        }

        /// <summary>
        /// Requires material to implement IBaseMaterial: the as-cast result is used without a null
        /// check, so any other material makes the next line throw.
        /// </summary>
        protected override void ReadConstants(
            IRenderer renderer,
            IMaterial material,
            ShaderTechnique technique,
            ref BasicConstantsPerObject constants
            )
        {
            var mat = material as IBaseMaterial;
            constants.Color = mat.DiffuseColor.ToVector3();
            constants.Brightness = mat.Brightness;
            constants.Alpha = mat.CombinedAlpha;
            // Depth comes from the renderer only in 2D mode, where the renderer must also
            // implement IDepthRenderer or the cast throws; in any other mode depth is 0.
            constants.Depth = renderer.RenderMode == DisplayDimensionMode.Mode2D ? ((IDepthRenderer)renderer).Depth : 0.0f;

            // World receives the transpose of the renderer's current transform, not the transform
            // itself.
            var xform = (renderer as Renderer).Transform;
            xform.Transpose();
            constants.World = xform;
        }

        protected override void ReadInstanceConstants(
            int instanceIndex,
            IRenderer renderer,
            IMaterial material,
            ShaderTechnique technique,
            ref InstancingNotSupported constants
            )
        {
            //nothing
        }
    }
}
