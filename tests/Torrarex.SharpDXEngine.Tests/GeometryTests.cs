using System;
using System.Linq;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Geometry;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    // A game's own geometry (two quads) counting its initialisations.
    public class TwoQuadsGeometry : DynamicQuadBufferGeometry
    {
        public static int Initialized;

        public TwoQuadsGeometry() : base(2)
        {
        }

        public override void Initialize()
        {
            Initialized++;
            base.Initialize();
        }
    }

    public class GeometryTests
    {
        private static float[] Vertex(DrawRecord draw, int vertex, int at, int count) =>
            Enumerable.Range(0, count).Select(i => BitConverter.ToSingle(draw.VertexData, (draw.StartVertex + vertex) * 40 + at + i * 4)).ToArray();

        private static void Add(SceneNode node, IRenderer renderer)
        {
            node.Renderer = renderer;
            node.Material = new TexturedMaterial { UseVertexColors = true };
            TestHost.Scene.AddNode(node);
            TestHost.Frames();
            TestHost.FramesUntil(() => node.IsLoaded);
        }

        private static Renderer Start(RendererImplementationType type)
        {
            TestHost.Start();
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { Z = -5 });
            return (Renderer)EngineManagers.ImplementationFactory.NewRenderer(type, null);
        }

        [Fact]
        public void TrailPointsBecomeAStripOfTrailThicknessFadingWithEasedLife()
        {
            var trail = (Trail3DRenderer)Start(RendererImplementationType.Trail3D);
            trail.TrailThickness = 0.5f;
            var node = new TrailNode { TrailLifetime = 30 };
            Add(node, trail);
            Assert.Single(trail.TrailPoints);
            Assert.DoesNotContain(TestHost.DrawOneFrame(), r => r.Topology == PrimitiveTopology.TriangleStrip);
            node.X = 1;
            TestHost.Frames();
            node.X = 3;

            var draw = Assert.Single(TestHost.DrawOneFrame(), r => r.Topology == PrimitiveTopology.TriangleStrip);
            Assert.Equal(6, draw.VertexCount);
            Assert.Equal(new[] { 3f, 3, 1, 1, 0, 0 }, Enumerable.Range(0, 6).Select(v => Vertex(draw, v, 0, 1)[0]));
            // The oldest point: across Cross(up, forward) = y, half-width 0.5 x fade; alpha = fade.
            var fade = 1 - trail.TrailPoints.Last.Value.EasedLife;
            Assert.True(fade < 1);
            Assert.Equal(new[] { 0.5f * fade, 0, 1, 1, 1, 1, fade }, Vertex(draw, 4, 4, 7));
            Assert.Equal(-0.5f * fade, Vertex(draw, 5, 4, 1)[0]);
        }

        [Fact]
        public void CubeHasOneColourPerFaceAndOwnGeometryIsInitialisedOncePerType()
        {
            var cube = Start(RendererImplementationType.Custom);
            cube.StencilBufferWriteMode = StencilBufferWrite.Invert;
            cube.CullMode = GameEngine.Rendering.CullMode.None; // back faces drawn too
            Add(new SceneNode(), cube);
            TwoQuadsGeometry.Initialized = 0;
            Add(new SceneNode(), new CustomRenderer(typeof(TwoQuadsGeometry)));
            Add(new SceneNode(), new CustomRenderer(typeof(TwoQuadsGeometry)));

            var draws = TestHost.DrawOneFrame();
            var draw = Assert.Single(draws, r => r.VertexCount == 36);
            var faces = Enumerable.Range(0, 36).GroupBy(v => v / 6, v => string.Join(",", Vertex(draw, v, 16, 4))).Select(f => f.Distinct().Single());
            Assert.Equal(new[] { "1,0,0,1", "0,1,0,1", "0,0,1,1", "1,1,0,1", "1,0,1,1", "0,1,1,1" }, faces);
            Assert.Equal(StencilOperation.Invert, draw.DepthStencilState.Description.FrontFace.PassOperation);
            Assert.Equal(draw.DepthStencilState.Description.FrontFace, draw.DepthStencilState.Description.BackFace);

            // Initialize, run once for both, gives the sized dynamic geometry its buffers (slip e4).
            Assert.Equal(1, TwoQuadsGeometry.Initialized);
            Assert.Equal(2, draws.Count(r => r.IndexCount == 12 && r.IndexData[12] == 4));
        }
    }
}
