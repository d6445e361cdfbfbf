/*
 * Built-in textured shader effect with two techniques: a per-object one and an instanced one that
 * share the same pixel shader. ReadConstants fills one object's constant block from a textured
 * material and its renderer. ReadInstanceConstants writes the same values into slot instanceIndex
 * of packed float arrays, four floats per vector and sixteen per matrix. The texture window
 * expresses the material's current frame, offset by the package's base frame, as fractions of the
 * texture package's width and height.
 */
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.GameEngine.Maths;
using System.Threading.Tasks;
using Vector4 = Torrarex.GameEngine.Maths.Vector4;
using Matrix = Torrarex.GameEngine.Maths.Matrix;


namespace Torrarex.SharpDXEngine.Rendering.Shaders.Builtin
{
    public class TexturedEffect : ShaderEffect<BasicConstantsPerObject, InstancedConstantsPerObject>
    {
        public TexturedEffect() : base(ConstantBufferBinding.VertexShader, ConstantBufferBinding.VertexShader, ConstantBufferBinding.None)
        {
        }

        protected override async Task LoadAsyncInternal()
        {
            // Both techniques must be loaded before use; they are awaited one after the other.
            await InitializeTechniqueAsync(ShaderTechnique.Default, "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\Textured_VS.fxo", "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\Textured_PS.fxo");
            await InitializeTechniqueAsync(ShaderTechnique.Instanced, "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\Textured_Inst_VS.fxo", "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\Textured_PS.fxo");
        }

        protected override void ReadConstants(IRenderer renderer, IMaterial material, ShaderTechnique technique, ref BasicConstantsPerObject constants)
        {
            // The material must implement ITexturedMaterialImplementation; any other material
            // yields null here and fails on the next line.
            var mtl = material as ITexturedMaterialImplementation;
            constants.Color = mtl.DiffuseColor.ToVector3();
            constants.Brightness = mtl.Brightness;
            constants.Alpha = mtl.CombinedAlpha;
            // Depth is read only in 2D mode, where the renderer must also implement
            // IDepthRenderer; otherwise it is 0.
            constants.Depth = renderer.RenderMode == DisplayDimensionMode.Mode2D ? ((IDepthRenderer)renderer).Depth : 0;
            Matrix transformMatrix = ((Renderer)renderer).Transform;
            // The matrix is transposed because HLSL reads constant-buffer matrices in column-major
            // order by default.
            transformMatrix.Transpose();
            constants.World = transformMatrix;
            constants.AlphaThreshold = mtl.AlphaThreshold;
            Rectangle frame;
            mtl.GetTextureFrame(out frame);
            // The components are (base X + frame X)/width, (base Y + frame Y)/height, frame
            // width/width and frame height/height.
            constants.TextureWindow = new Vector4((mtl.TexturePkg.BaseFrame.X + frame.X) / mtl.TexturePkg.Description.Width,
                (mtl.TexturePkg.BaseFrame.Y + frame.Y) / mtl.TexturePkg.Description.Height,
                frame.Width / mtl.TexturePkg.Description.Width,
                frame.Height / mtl.TexturePkg.Description.Height);


        }

        protected override void ReadInstanceConstants(int instanceIndex, IRenderer renderer, IMaterial material, ShaderTechnique technique, ref InstancedConstantsPerObject constants)
        {
            var mtl = material as ITexturedMaterialImplementation;
            unsafe
            {
                // - xyzw
                fixed (float* arr = constants.ColorAlpha)
                {
                    // Each instance owns four consecutive floats, so instance 2 writes indices 8
                    // to 11.
                    arr[instanceIndex * 4 + 0] = mtl.DiffuseColor.Red;
                    arr[instanceIndex * 4 + 1] = mtl.DiffuseColor.Green;
                    arr[instanceIndex * 4 + 2] = mtl.DiffuseColor.Blue;
                    arr[instanceIndex * 4 + 3] = mtl.CombinedAlpha;
                }
                // - xyzw
                fixed (float* arr = constants.BrightnessDepthAlphaThreshold)
                {
                    arr[instanceIndex * 4 + 0] = mtl.Brightness;
                    arr[instanceIndex * 4 + 1] = renderer.RenderMode == DisplayDimensionMode.Mode2D ? ((IDepthRenderer)renderer).Depth : 0;
                    arr[instanceIndex * 4 + 2] = mtl.AlphaThreshold;
                    // The fourth component is filled with 0 to complete the four-float slot.
                    arr[instanceIndex * 4 + 3] = 0;
                }
            }

            Matrix transformMatrix = ((Renderer)renderer).Transform;
            transformMatrix.Transpose();
            unsafe
            {
                fixed (float* arr = constants.World)
                {
                    // Each instance owns sixteen floats, so instance 2 fills indices 32 to 47 with
                    // the transposed transform.
                    for (int i = 0; i < 16; i++)
                    {
                        arr[(instanceIndex * 16) + i] = transformMatrix[i];
                    }
                }
            }

            Rectangle frame;
            mtl.GetTextureFrame(out frame);
            var textureWindow = new Vector4((mtl.TexturePkg.BaseFrame.X + frame.X) / mtl.TexturePkg.Description.Width,
                (mtl.TexturePkg.BaseFrame.Y + frame.Y) / mtl.TexturePkg.Description.Height,
                frame.Width / mtl.TexturePkg.Description.Width,
                frame.Height / mtl.TexturePkg.Description.Height);

            unsafe
            {
                fixed (float* arr = constants.TextureWindow)
                {
                    // The texture window is stored in the same four-floats-per-instance layout as
                    // the colour array.
                    arr[instanceIndex * 4 + 0] = textureWindow[0];
                    arr[instanceIndex * 4 + 1] = textureWindow[1];
                    arr[instanceIndex * 4 + 2] = textureWindow[2];
                    arr[instanceIndex * 4 + 3] = textureWindow[3];
                }
            }
        }
    }
}
