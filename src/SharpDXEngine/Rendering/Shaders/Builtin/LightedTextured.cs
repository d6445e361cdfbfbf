using System;
using System.Threading.Tasks;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;

namespace Torrarex.SharpDXEngine.Rendering.Shaders.Builtin
{
    public abstract class LightedTexturedEffect : ShaderEffect<LightedConstantsPerObject, InstancingNotSupported>
    {
        private readonly string VertexShaderPath;
        private readonly string PixelShaderPath;

        protected LightedTexturedEffect(ConstantBufferBinding objectConstantBinding, ConstantBufferBinding lightingType, string vertexShaderPath, string pixelShaderPath) : 
            base(ConstantBufferBinding.VertexShader, objectConstantBinding, lightingType)
        {
            VertexShaderPath = vertexShaderPath;
            PixelShaderPath = pixelShaderPath;
        }

        protected override async Task LoadAsyncInternal()
        {
            await this.InitializeTechniqueAsync(
                ShaderTechnique.Default,
                VertexShaderPath,
                PixelShaderPath);
        }

        protected override void ReadConstants(
            IRenderer renderer,
            IMaterial material,
            ShaderTechnique technique,
            ref LightedConstantsPerObject constants
            )
        {
            var mat = material as ITexturedMaterialImplementation;
            var mat2 = material as ILightedMaterial;
            constants.DiffuseColor = mat2.DiffuseColor.ToVector3();
            constants.EmissiveColor = mat2.EmissiveColor.ToVector3();
            constants.SpecularColor = mat2.SpecularColor.ToVector3();
            constants.SpecularPower = mat2.SpecularPower;

            var xform = (renderer as Renderer).Transform;
            xform.Transpose();
            constants.World = xform;

            Rectangle frame;
            mat.GetTextureFrame(out frame);
            constants.TextureWindow = new Vector4(
                (mat.TexturePkg.BaseFrame.X + frame.X) / mat.TexturePkg.Description.Width,
                (mat.TexturePkg.BaseFrame.Y + frame.Y) / mat.TexturePkg.Description.Height,
                (frame.Width) / mat.TexturePkg.Description.Width,
                (frame.Height) / mat.TexturePkg.Description.Height);
            constants.Brightness = mat.Brightness;
            constants.Alpha = mat.CombinedAlpha;
            constants.AlphaThreshold = mat.AlphaThreshold;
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

    public class VertexLightingTexturedEffect : LightedTexturedEffect
    {
        public VertexLightingTexturedEffect() : base(
            ConstantBufferBinding.VertexShader,
            ConstantBufferBinding.VertexShader,
            @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\LightedTextured_VertexLighting_VS.fxo",
            @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\LightedTextured_VertexLighting_PS.fxo")
        { }
    }

    public class PixelLightingTexturedEffect : LightedTexturedEffect
    {
        public PixelLightingTexturedEffect() : base(
            ConstantBufferBinding.All,
            ConstantBufferBinding.PixelShader,
            @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\LightedTextured_PixelLighting_VS.fxo",
            @"SharpDXEngine\Rendering\Shaders\Builtin\Bin\LightedTextured_PixelLighting_PS.fxo")
        { }
    }
}
