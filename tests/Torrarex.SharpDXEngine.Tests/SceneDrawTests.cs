/*
 * Checks how scenes become draw calls. It checks which camera's constants each node's draw carries
 * and which target it lands on. It checks that a target assigned to a camera between frames is
 * used for projection. It checks the order that the default, simple and custom sorters give.
 * Sprite writes a distinct 1x1 PNG per node, so Drawn can find a node's draws by the texture they
 * sample. Order renders one frame and turns the draws into a string of node names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Scenes.Partitioning;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.SharpDXEngine.Rendering.RenderLists;
using Torrarex.SharpDXEngine.Rendering.RenderTargets;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class SceneDrawTests
    {
        [Fact]
        public void EachEnabledCameraDrawsItsNodesWithItsOwnFrameConstants()
        {
            TestHost.Start();
            var camera = new Camera(DisplayDimensionMode.Mode3D) { Position = new Vector3(1, 2, -5) };
            TestHost.Scene.AddNode(camera);
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { Enabled = false });
            TestHost.Scene.AddNode(new SceneNode()); // no renderer: skipped
            var flat = Sprite("flat");
            var deep = Sprite("deep", true, 3);
            var batched = Sprite("batched", false, 3);
            ((Renderer)batched.Renderer).RenderMode = DisplayDimensionMode.Mode3D; // batched by the 3D camera through the 2D constants
            var all = TestHost.Context3D.DrawRecords;
            // Records gathered before this point are dropped, so the wait and the checks below see
            // only draws from this scene.
            all.Clear();
            TestHost.FramesUntil(() => Drawn(all, deep).Any() && Drawn(all, flat).Any() && Drawn(all, batched).Any());

            // The first draw of each node (the 3D one after the 2D one) already carries its own camera's constants.
            Assert.Equal(Transposed(camera.ViewProjection).Concat(new[] { 1f, 2f, -5f }), Floats(Drawn(all, deep).First()).Take(19));
            // The 2D sprite draws with the default camera's constants, not the added 3D camera's.
            Assert.Equal(Transposed(TestHost.Scene.DefaultCamera.ViewProjection), Floats(Drawn(all, flat).First()).Take(16));
            Assert.Equal(Transposed(camera.ViewProjection), Floats(Drawn(all, batched).First()).Take(16));

            var records = TestHost.DrawOneFrame();
            var backBuffer = ((BackBufferTarget)TestHost.RenderManager.Target).RenderTargetView;
            // In a steady frame, each node is drawn exactly once, into the back buffer.
            Assert.Same(backBuffer, Assert.Single(Drawn(records, deep)).RenderTargetView);
            Assert.Same(backBuffer, Assert.Single(Drawn(records, flat)).RenderTargetView);
        }

        [Fact]
        public void ACameraProjectsThroughTheSizeOfATargetAssignedBetweenFrames()
        {
            TestHost.Start();
            TestHost.Frames();
            var factory = EngineManagers.ImplementationFactory;
            var camera = TestHost.Scene.DefaultCamera;
            camera.RenderTarget = factory.NewRenderTarget(RenderTargetTypes.Texture2D, factory.NewTexture2DRenderTargetSettings(16, 8, "SceneDrawTests/rt"), TestHost.RenderManager.Devices);
            // Projecting (3, 4, 0) must return it unchanged with the 16x8 target assigned after a
            // frame has already run.
            Assert.Equal(new Vector3(3, 4, 0), camera.Project(new Vector3(3, 4, 0)));
        }

        [Fact]
        public void DefaultSorterDrawsByLayerThenModeThenOpaqueFrontToBackThenBlendedBackToFront()
        {
            // The top layer (above the GUI sprite) ends with [2D, 3D, 3D]: the last node follows the last 2D-to-3D
            // switch alone and still gets its depth.
            Assert.Equal("nearA farA farB nearB s n1 f1", Order(null));
        }

        [Fact]
        public void SimpleSorterKeepsAddOrderAndAGameSorterDecidesAlone()
        {
            // The simple sorter keeps the order in which the sprites were added, across layers and
            // modes.
            Assert.Equal("farA nearB nearA farB s n1 f1", Order(new SimpleSorter()));
            // Each node is inserted at the front and nothing is sorted, so the result is exactly
            // the reverse of add order.
            Assert.Equal("f1 n1 s farB nearA nearB farA", Order(new ReverseSorter()));
        }

        private static string Order(IRenderNodeSorter sorter)
        {
            // A null sorter leaves the host's default sorter in place.
            TestHost.Start(sorter: sorter);
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D));
            var nodes = new Dictionary<string, SpriteNode>
            {
                ["farA"] = Sprite("farA", true, 10),
                ["nearB"] = Sprite("nearB", true, 2, 0, true),
                ["nearA"] = Sprite("nearA", true, 2),
                ["farB"] = Sprite("farB", true, 10, 0, true),
                ["s"] = Sprite("s", false, 0, int.MaxValue),
                ["n1"] = Sprite("n1", true, 2, int.MaxValue),
                ["f1"] = Sprite("f1", true, 10, int.MaxValue),
            };
            TestHost.FramesUntil(() => nodes.Values.All(n => n.IsLoaded));
            var records = TestHost.DrawOneFrame();
            // Each draw is mapped to the names of the nodes whose texture it samples, and the
            // names are joined in draw order.
            return string.Join(" ", records.SelectMany(r => nodes.Where(n => Drawn(new[] { r }, n.Value).Any()).Select(n => n.Key)));
        }

        private static SpriteNode Sprite(string name, bool is3D = false, float z = 0, int layer = 0, bool blended = false)
        {
            // Each sprite gets its own file, so no two sprites share a texture resource.
            var path = TestHost.Write("SceneDrawTests/" + name + ".png", TestData.Png(1, 1, (x, y) => 0xFFFFFFFF));
            var node = new SpriteNode(path, is3D ? RendererImplementationType.Sprite3D : RendererImplementationType.Sprite) { Z = z, Layer = layer, TextureAlphaEnabled = blended };
            TestHost.Scene.AddNode(node);
            return node;
        }

        private static IEnumerable<DrawRecord> Drawn(IEnumerable<DrawRecord> records, SpriteNode node)
        {
            // A material without a loaded texture gives null, and then no draw matches.
            var texture = ((TexturedMaterial)node.Material).TexturePkg?.ShaderResourceView?.Resource;
            return records.Where(r => texture != null && r.PixelShaderResources.FirstOrDefault()?.Resource == texture);
        }

        /// <summary>
        /// Reads the first vertex constant buffer as floats.
        /// </summary>
        private static float[] Floats(DrawRecord record) => MemoryMarshal.Cast<byte, float>(record.VertexConstantData[0]).ToArray();

        private static IEnumerable<float> Transposed(Matrix m)
        {
            var t = Matrix.Transpose(m);
            // Yields the 16 elements of the transposed matrix in indexer order, the form compared
            // with the vertex constants.
            return Enumerable.Range(0, 16).Select(i => t[i]);
        }

        private class ReverseSorter : IRenderNodeSorter
        {
            public void AddNode(List<RenderListNode> nodeList, RenderListNode newNode) => nodeList.Insert(0, newNode);

            /// <summary>
            /// Leaving prepare and sort empty keeps the list exactly as AddNode built it.
            /// </summary>
            public void PrepareNodes(IDefaultSceneGraphVisitor visitor, List<RenderListNode> nodeList) { }

            public void SortNodes(List<RenderListNode> nodeList) { }
        }
    }
}
