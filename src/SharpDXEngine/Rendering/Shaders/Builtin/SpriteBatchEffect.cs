/*
 * Loads the sprite vertex and pixel shaders as the default technique and supplies no per-object or
 * per-instance data. The constant type is NoConstants and both constant hooks are empty.
 */
using System;
using System.Threading.Tasks;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Renderers;

namespace Torrarex.SharpDXEngine.Rendering.Shaders.Builtin
{
    public class SpriteBatchEffect : ShaderEffect<NoConstants, InstancingNotSupported>
    {
        /// <summary>
        /// Unlike the full-screen-quad effect, the first binding here is VertexShader rather than
        /// None; the other two stay None.
        /// </summary>
        public SpriteBatchEffect() : base(
            ConstantBufferBinding.VertexShader,
            ConstantBufferBinding.None,
            ConstantBufferBinding.None)
        { }

        protected override async Task LoadAsyncInternal()
        {
            await this.InitializeTechniqueAsync(
                ShaderTechnique.Default,
                @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\Sprite_VS.fxo",
                @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\Sprite_PS.fxo");
        }

        /// <summary>
        /// Nothing is read from renderer or material here, so material is not required to implement
        /// any particular interface.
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
