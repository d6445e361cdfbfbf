using System;
using System.Linq;
using System.Text;
using SharpDX.Direct3D11;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class MaterialTests
    {
        private static void Cube(TexturedMaterial material)
        {
            var node = new SceneNode { Material = material, Renderer = EngineManagers.ImplementationFactory.NewRenderer(RendererImplementationType.Custom, null) };
            TestHost.Scene.AddNode(node);
            TestHost.FramesUntil(() => node.IsLoaded);
        }

        [Fact]
        public void MaterialsChooseEffectBlendTextureSamplerAndFrameAndAnswerIsPixelFilled()
        {
            TestHost.Start();
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { Z = -5 });
            // An 8x8 texture whose collision map (a bit per 4x4 cell) fills the bottom-right cell only.
            var png = TestHost.Write("MaterialTests/c.png", TestData.Png(8, 8, (x, y) => 0xFFFFFF80));
            TestHost.Load(png, new TextureLoadingOptions { CollisionMapData = new byte[] { 8 } });
            Cube(new TexturedMaterial { UseVertexColors = true });
            Cube(new TexturedMaterial(png) { UseVertexColors = true });
            Cube(new LightedTexturedMaterial(png) { LightingEnabled = false });
            Cube(new TexturedMaterial()); // no texture and no vertex colours: not drawn
            var blended = new TexturedMaterial(png) { TextureAlphaEnabled = true };
            blended.SetTextureFrame(new Rectangle(0, 4, 8, 4));
            Cube(blended);

            Assert.Equal(new[] { "Colored_VS", "TexturedColored_VS", "Textured_VS", "Textured_VS" }, TestHost.DrawOneFrame().Where(r => r.VertexCount == 36)
                .Select(r => Encoding.ASCII.GetString(r.VertexShader.Bytecode).Split(' ')[0]).OrderBy(s => s, StringComparer.Ordinal));
            DrawRecord draw = null;
            foreach (var mode in Enum.GetValues<TextureSamplerAddressMode>())
            {
                blended.Sampler.AddressMode = mode;
                draw = Assert.Single(TestHost.DrawOneFrame(), r => r.VertexCount == 36 && r.BlendState.Description.RenderTarget[0].IsBlendEnabled);
                var sampler = draw.PixelSamplers[0].Description;
                Assert.Equal(mode + "," + mode, sampler.AddressU + "," + sampler.AddressV);
            }
            Assert.Same(blended.TexturePkg.ShaderResourceView, draw.PixelShaderResources[0]);
            // The per-object TextureWindow (@64) is the frame's share of the texture.
            Assert.Equal(new[] { 0, 0.5f, 1, 0.5f }, Enumerable.Range(16, 4).Select(i => BitConverter.ToSingle(draw.VertexConstantData[1], i * 4)));
            // Frame pixel (x, 0) is texture pixel (x, 4).
            Assert.Equal(new[] { false, true, true }, new[] { 3, 4, 7 }.Select(x => blended.IsPixelFilled(x, 0)));
        }

        [Fact]
        public void AnExplicitBlendModeIsKeptWhileNoneFollowsAlpha()
        {
            TestHost.Start();
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { Z = -5 });
            var material = new TexturedMaterial(TestHost.Write("MaterialTests/w.png", TestData.Png(2, 2, (x, y) => ~0u)));
            Cube(material);
            foreach (var (mode, alpha, blended) in new[] { (BlendMode.AlphaBlend, 1f, true), (BlendMode.NoBlend, 0.5f, false), (BlendMode.None, 0.5f, true), (BlendMode.None, 1f, false) })
            {
                material.BlendMode = mode;
                material.Alpha = alpha;
                TestHost.Frames();
                var state = Assert.Single(TestHost.DrawOneFrame(), r => r.VertexCount == 36).BlendState.Description.RenderTarget[0];
                Assert.Equal((mode, alpha, blended, ColorWriteMaskFlags.All), (mode, alpha, (bool)state.IsBlendEnabled, state.RenderTargetWriteMask));
            }
        }
    }
}
