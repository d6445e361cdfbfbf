/*
 * Checks how sprite nodes reach the 3D device. Each test adds SpriteNode instances to a fresh
 * scene, waits for their textures to load, draws one frame and inspects the recorded draws.
 * Batched sprites are picked out by their 48-byte vertex stride and their texture view. Sprite3D
 * nodes are drawn one call each, with a start vertex that depends on the flip.
 */
using System;
using System.Linq;
using SharpDX.Direct3D11;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.RenderLists;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class SpriteTests
    {
        [Fact]
        public void SpritesSharingATextureAreDrawnInOneBatchWithTheirVertexData()
        {
            TestHost.Start(GuiRenderingSystemTypes.Direct2D, new SimpleSorter());
            var first = Add(Png("a", 4), 100, 50);
            first.Flip = SpriteFlip.Horizontal;
            first.Brightness = 0.5f;
            first.AlphaThreshold = 0.25f;
            var material = first.TexturedMaterial;
            material.DiffuseColor = new Color3(1f, 0.5f, 0.25f);
            material.Alpha = 0.5f;
            material.SetTextureFrame(new Rectangle(2, 0, 2, 2));
            // Reuses the a.png file written above, so this sprite shares first's texture and, with
            // the same alpha, joins its batch.
            Add("SpriteTests/a.png", 10, 10).TexturedMaterial.Alpha = 0.5f;
            var third = Add(Png("b", 2), 10, 10);
            ((TexturedMaterial)third.Material).BlendMode = BlendMode.Opaque;
            TestHost.FramesUntil(() => TestHost.Scene.Nodes.OfType<SpriteNode>().All(n => n.IsLoaded));

            var batches = TestHost.DrawOneFrame().Where(r => r.VertexBuffer.Stride == 48).ToArray();

            // The first two sprites give one blended batch of 12 indices, 2 sprites × 6 each. The
            // opaque third sprite gets its own 6-index batch with blending off.
            Assert.Equal(new[] { (12, Srv(first), true), (6, Srv(third), false) }, batches.Take(2).Select(r => (r.IndexCount, r.PixelShaderResources[0], (bool)r.BlendState.Description.RenderTarget[0].IsBlendEnabled)));
            // Byte offset of the first vertex the batch draws: the 16-bit index at StartIndex (2
            // bytes per index) plus BaseVertex, times the 48-byte stride.
            var at = (batches[0].BaseVertex + BitConverter.ToUInt16(batches[0].IndexData, batches[0].StartIndex * 2)) * 48;
            // corner (-.5,-.5) of the 2x2 frame at (100,50), colour, alpha, u flipped in frame x 2..4 of 4, brightness, threshold
            Assert.Equal(new[] { 99f, 49f, 1f, 0.5f, 0.25f, 0.5f, 1f, 0f, 0.5f, 0.25f }, new[] { 0, 1, 4, 5, 6, 7, 8, 9, 10, 11 }.Select(i => BitConverter.ToSingle(batches[0].VertexData, at + i * 4)));
        }

        [Fact]
        public void AFullBatchIsDrawnAndANewOneStarted()
        {
            TestHost.Start();
            // One sprite more than a batch holds, all sharing one texture.
            var count = TestHost.RenderManager.Context.SpriteBatch.MaxBatchSize + 1;
            var path = Png("c", 2);
            var nodes = Enumerable.Range(0, count).Select(i => Add(path, i, 0)).ToArray();
            TestHost.FramesUntil(() => nodes.All(n => n.IsLoaded));

            var batches = TestHost.DrawOneFrame().Where(r => r.VertexBuffer.Stride == 48 && r.PixelShaderResources[0] == Srv(nodes[0]));

            // The full batch holds (count − 1) × 6 indices, and the leftover sprite starts a
            // second batch of 6.
            Assert.Equal(new[] { (count - 1) * 6, 6 }, batches.Select(r => r.IndexCount));
        }

        [Fact]
        public void Sprite3DIsDrawnUnbatchedWithTheFlipPickingTheVertexOffset()
        {
            TestHost.Start();
            // A 3D camera placed 5 units back on z for the Sprite3D nodes.
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { Position = new Vector3(0, 0, -5) });
            var left = Add(Png("d", 4), -3, 0, RendererImplementationType.Sprite3D);
            var right = Add("SpriteTests/d.png", 3, 0, RendererImplementationType.Sprite3D);
            left.Flip = SpriteFlip.Horizontal;
            right.Flip = SpriteFlip.Vertical;
            TestHost.FramesUntil(() => left.IsLoaded && right.IsLoaded);

            var draws = TestHost.DrawOneFrame().Where(r => r.Kind == "Draw" && r.PixelShaderResources.FirstOrDefault() == Srv(left));

            // offset 6 for a horizontal flip, 12 for vertical; World (transposed) moves by X
            Assert.Equal(new[] { (6, 6, -3f), (12, 6, 3f) }, draws.Select(r => (r.StartVertex, r.VertexCount, BitConverter.ToSingle(r.VertexConstantData[1], 12))).OrderBy(d => d));
        }

        /// <summary>
        /// ~0u sets every channel to 255, giving an opaque white texture width pixels wide and 2
        /// high.
        /// </summary>
        private static string Png(string name, int width) => TestHost.Write("SpriteTests/" + name + ".png", TestData.Png(width, 2, (_, _) => ~0u));

        private static SpriteNode Add(string texture, float x, float y, RendererImplementationType type = RendererImplementationType.Sprite)
        {
            var node = new SpriteNode(texture, type) { X = x, Y = y };
            TestHost.Scene.AddNode(node);
            return node;
        }

        /// <summary>
        /// A draw record's pixel shader resource is compared with this view to tell which texture
        /// it used.
        /// </summary>
        private static ShaderResourceView Srv(SpriteNode node) => ((TexturedMaterial)node.Material).TexturePkg.ShaderResourceView;
    }
}
