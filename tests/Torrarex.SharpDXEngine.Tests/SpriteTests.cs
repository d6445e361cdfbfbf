using System;
using System.Linq;
using SharpDX.Direct3D11;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.RenderLists;
using Torrarex.SharpDXEngine.Rendering.Textures;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class SpriteTests
    {
        [Fact]
        public void SpritesSharingATextureAreDrawnInOneBatchWithTheirVertexData()
        {
            TestHost.Start(GuiRenderingSystemTypes.Direct2D, new SimpleSorter());
            TestHost.Write("SpriteTests/a.png", TestData.Png(4, 2, (x, y) => 0xFF0000FF));
            TestHost.Write("SpriteTests/b.png", TestData.Png(2, 2, (x, y) => 0x00FF00FF));
            var first = new SpriteNode("SpriteTests/a.png") { X = 100, Y = 50, Flip = SpriteFlip.Horizontal, Brightness = 0.5f, AlphaThreshold = 0.25f };
            first.TexturedMaterial.DiffuseColor = new Color3(1f, 0.5f, 0.25f);
            first.TexturedMaterial.CombinedAlpha = 0.5f;
            first.TexturedMaterial.SetTextureFrame(new Rectangle(2, 0, 2, 2));
            var second = new SpriteNode("SpriteTests/a.png") { X = 10, Y = 10 };
            second.TexturedMaterial.CombinedAlpha = 0.5f;
            var third = new SpriteNode("SpriteTests/b.png") { X = 10, Y = 10 };
            var nodes = new[] { first, second, third };
            foreach (var node in nodes)
                TestHost.Scene.AddNode(node);
            TestHost.FramesUntil(() => nodes.All(n => n.IsLoaded));

            var batches = TestHost.DrawOneFrame().Where(r => r.VertexBuffer.Stride == 48).ToArray();

            Assert.Equal(new[] { 12, 6 }, batches.Take(2).Select(r => r.IndexCount));
            Assert.Equal(Srv(first), batches[0].PixelShaderResources[0]);
            Assert.Equal(Srv(third), batches[1].PixelShaderResources[0]);
            var v = Vertex(batches[0], 0);
            // corner (-0.5,-0.5) of a 2x2 frame at (100,50); u flipped; frame x 2..4 of a 4-wide texture
            Assert.Equal(new[] { 99f, 49f, 1f, 1f, 0.5f, 0.25f, 0.5f, 1f, 0f, 0.5f, 0.25f }, new[] { v[0], v[1], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11] });
        }

        [Fact]
        public void AFullBatchIsDrawnAndANewOneStarted()
        {
            TestHost.Start();
            TestHost.Write("SpriteTests/c.png", TestData.Png(2, 2, (x, y) => 0xFFFFFFFF));
            var count = TestHost.RenderManager.Context.SpriteBatch.MaxBatchSize + 1;
            var nodes = Enumerable.Range(0, count).Select(i => new SpriteNode("SpriteTests/c.png") { X = i }).ToArray();
            foreach (var node in nodes)
                TestHost.Scene.AddNode(node);
            TestHost.FramesUntil(() => nodes.All(n => n.IsLoaded));

            var batches = TestHost.DrawOneFrame().Where(r => r.VertexBuffer.Stride == 48 && r.PixelShaderResources[0] == Srv(nodes[0])).ToArray();

            Assert.Equal(new[] { (count - 1) * 6, 6 }, batches.Select(r => r.IndexCount));
        }

        [Fact]
        public void Sprite3DIsDrawnUnbatchedWithTheFlipPickingTheVertexOffset()
        {
            TestHost.Start();
            TestHost.Write("SpriteTests/d.png", TestData.Png(4, 2, (x, y) => 0xFFFFFFFF));
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { Position = new Vector3(0, 0, -5) });
            var left = new SpriteNode("SpriteTests/d.png", RendererImplementationType.Sprite3D) { X = -3, Flip = SpriteFlip.Horizontal };
            var right = new SpriteNode("SpriteTests/d.png", RendererImplementationType.Sprite3D) { X = 3, Flip = SpriteFlip.Vertical };
            TestHost.Scene.AddNode(left);
            TestHost.Scene.AddNode(right);
            TestHost.FramesUntil(() => left.IsLoaded && right.IsLoaded);

            var draws = TestHost.DrawOneFrame().Where(r => r.Kind == "Draw" && r.PixelShaderResources.FirstOrDefault() == Srv(left)).ToArray();
            foreach (var d in draws) Console.WriteLine(d.StartVertex + " " + d.VertexCount+ " " + d.VertexBuffer.Stride + " " + string.Join(",", Enumerable.Range(0,16).Select(i => BitConverter.ToSingle(d.VertexConstantData[1], i*4))));

            Assert.Equal(new[] { 6, 12 }, draws.Select(r => r.StartVertex).OrderBy(o => o));
            Assert.All(draws, r => Assert.Equal(6, r.VertexCount));
        }

        private static ShaderResourceView Srv(SpriteNode node) => ((Rendering.Materials.TexturedMaterial)node.Material).TexturePkg.ShaderResourceView;

        private static float[] Vertex(DrawRecord record, int index)
        {
            var at = (record.BaseVertex + BitConverter.ToUInt16(record.IndexData, record.StartIndex * 2) + index) * 48;
            return Enumerable.Range(0, 12).Select(i => BitConverter.ToSingle(record.VertexData, at + i * 4)).ToArray();
        }
    }
}
