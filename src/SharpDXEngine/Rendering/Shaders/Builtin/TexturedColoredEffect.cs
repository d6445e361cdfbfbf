/*
 * Supplies per-object constants for a textured, tinted draw. It loads one shader pair as the
 * default technique. On each draw it fills a BasicConstantsPerObject with the material's color,
 * brightness, alpha and alpha threshold, a 2D depth, the transposed renderer transform and the
 * texture window of the material's current frame. It uses the same constant type and bindings as
 * ColoredEffect and adds the threshold and texture window.
 */
using System;
using System.Threading.Tasks;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;

namespace Torrarex.SharpDXEngine.Rendering.Shaders.Builtin
{
    public class TexturedColoredEffect : ShaderEffect<BasicConstantsPerObject, InstancingNotSupported>
    {
        public TexturedColoredEffect() : base(
            ConstantBufferBinding.VertexShader,
            ConstantBufferBinding.All,
            ConstantBufferBinding.None)
        { }

        protected override async Task LoadAsyncInternal()
        {
            await this.InitializeTechniqueAsync(
                ShaderTechnique.Default,
                @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\TexturedColored_VS.fxo",
                @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\TexturedColored_PS.fxo");
        }

        protected override void ReadConstants(
            IRenderer renderer,
            IMaterial material,
            ShaderTechnique technique,
            ref BasicConstantsPerObject constants
            )
        {
            // material must implement ITexturedMaterialImplementation; a null from the as-cast
            // makes the next line throw.
            var mat = material as ITexturedMaterialImplementation;
            constants.Color = mat.DiffuseColor.ToVector3();
            constants.Brightness = mat.Brightness;
            constants.Alpha = mat.CombinedAlpha;
            // Outside 2D mode depth is 0; in 2D mode the renderer must implement IDepthRenderer or
            // the cast throws.
            constants.Depth = renderer.RenderMode == DisplayDimensionMode.Mode2D ? ((IDepthRenderer)renderer).Depth : 0.0f;

            var xform = (renderer as Renderer).Transform;
            xform.Transpose();
            constants.World = xform;
            constants.AlphaThreshold = mat.AlphaThreshold;

            // Texture coordinates are normalized against the texture's size, so a frame at the
            // origin covering the whole texture yields (0, 0, 1, 1).
            Rectangle frame;
            mat.GetTextureFrame(out frame);
            constants.TextureWindow = new Vector4(
                (mat.TexturePkg.BaseFrame.X + frame.X) / mat.TexturePkg.Description.Width,
                (mat.TexturePkg.BaseFrame.Y + frame.Y) / mat.TexturePkg.Description.Height,
                (frame.Width) / mat.TexturePkg.Description.Width,
                (frame.Height) / mat.TexturePkg.Description.Height);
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
