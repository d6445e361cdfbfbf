/*
 * Loads the full-screen-quad vertex and pixel shaders as the default technique and supplies no
 * per-draw data. The constant type is NoConstants, all three constant-buffer bindings are None,
 * and neither constant hook writes anything.
 */
using System;
using System.Threading.Tasks;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Renderers;

namespace Torrarex.SharpDXEngine.Rendering.Shaders.Builtin
{
    public class FullScreenQuadEffect : ShaderEffect<NoConstants, InstancingNotSupported>
    {
        public FullScreenQuadEffect() : base(
            ConstantBufferBinding.None,
            ConstantBufferBinding.None,
            ConstantBufferBinding.None)
        { }

        protected override async Task LoadAsyncInternal()
        {
            await this.InitializeTechniqueAsync(
                ShaderTechnique.Default,
                @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\FullScreenQuad_VS.fxo",
                @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\FullScreenQuad_PS.fxo"
                );
        }

        /// <summary>
        /// Left empty because NoConstants gives nothing to fill. Nothing is read from renderer or
        /// material, so material may be of any type.
        /// </summary>
        protected override void ReadConstants(
            IRenderer renderer,
            IMaterial material,
            ShaderTechnique technique,
            ref NoConstants constants
            )
        { }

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
