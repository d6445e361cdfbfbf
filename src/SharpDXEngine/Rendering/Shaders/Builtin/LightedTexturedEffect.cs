/*
 * Shared base for the two textured, lit effects. Each subclass passes its own shader pair and
 * constant-buffer bindings, and the base loads that pair as the default technique. On each draw
 * the base fills a LightedConstantsPerObject from the material's lighting colors, texture frame
 * and alpha settings, plus the renderer's transform. The vertex-lighting variant binds both object
 * and light data to the vertex shader; the pixel-lighting variant binds object data to all stages
 * and light data to the pixel shader.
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
    public abstract class LightedTexturedEffect : ShaderEffect<LightedConstantsPerObject, InstancingNotSupported>
    {
        /// <summary>
        /// Set once in the constructor and read by LoadAsyncInternal, so the paths a subclass
        /// passes decide which compiled shaders load.
        /// </summary>
        private readonly string VertexShaderPath;
        private readonly string PixelShaderPath;

        protected LightedTexturedEffect(ConstantBufferBinding objectConstantBinding, ConstantBufferBinding lightDataConstantsBinding, string vertexShaderPath, string pixelShaderPath) : 
            base(ConstantBufferBinding.VertexShader, objectConstantBinding, lightDataConstantsBinding)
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
            // The same material object must implement both ITexturedMaterialImplementation and
            // ILightedMaterial; if either as-cast yields null, a later line throws.
            var texturedMaterial = material as ITexturedMaterialImplementation;
            var lightedMaterial = material as ILightedMaterial;
            constants.DiffuseColor = lightedMaterial.DiffuseColor.ToVector3();
            constants.EmissiveColor = lightedMaterial.EmissiveColor.ToVector3();
            constants.SpecularColor = lightedMaterial.SpecularColor.ToVector3();
            constants.SpecularPower = lightedMaterial.SpecularPower;

            var xform = (renderer as Renderer).Transform;
            xform.Transpose();
            constants.World = xform;

            // TextureWindow holds the frame's offset (the texture package's base frame plus the
            // material's current frame) and its size, each divided by the texture's width or
            // height. A frame at the origin covering the whole texture gives (0, 0, 1, 1).
            Rectangle frame;
            texturedMaterial.GetTextureFrame(out frame);
            constants.TextureWindow = new Vector4(
                (texturedMaterial.TexturePkg.BaseFrame.X + frame.X) / texturedMaterial.TexturePkg.Description.Width,
                (texturedMaterial.TexturePkg.BaseFrame.Y + frame.Y) / texturedMaterial.TexturePkg.Description.Height,
                (frame.Width) / texturedMaterial.TexturePkg.Description.Width,
                (frame.Height) / texturedMaterial.TexturePkg.Description.Height);
            // Brightness, alpha and the alpha threshold are read through the textured view of the
            // material, not the lighted one.
            constants.Brightness = texturedMaterial.Brightness;
            constants.Alpha = texturedMaterial.CombinedAlpha;
            constants.AlphaThreshold = texturedMaterial.AlphaThreshold;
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
