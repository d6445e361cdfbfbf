/*
 * Checks that quad particle renderers turn particle effects into draws. Each test starts the host
 * with a 3D camera at (0, 0, -5) and a white 16x16 PNG through Start. It builds a ParticleNode
 * whose renderer gets an effect, emitter or effect file through AddNode. It then advances frames
 * until the node is loaded. Draws renders one more frame and keeps the draws that sample that PNG.
 * The tests check index counts, and they read vertex positions and colours back out of each draw's
 * vertex data with Read.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Particles.Mercury;
using Torrarex.GameEngine.Particles.Mercury.Emitters;
using Torrarex.GameEngine.Particles.Mercury.Proxies;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Renderers.Particles.Mercury;
using Torrarex.SharpDXEngine.Rendering.Textures;
using Xunit;
using V3 = System.Numerics.Vector3;

namespace Torrarex.SharpDXEngine.Tests
{
    public class ParticleTests
    {
        [Fact]
        public void QuadParticlesDrawOneCameraFacingQuadPerLiveParticleOfEachEmitter()
        {
            var texture = Start("ParticleTests/spark.png");
            var effect = new ParticleEffect();
            effect.Emitters.Add(new PointEmitter { ParticleTexture = texture, Budget = 4, ReleaseQuantity = 2, Term = 100 });
            effect.Emitters.Add(new PointEmitter { ParticleTexture = texture, Budget = 6, ReleaseQuantity = 3, Term = 100 });
            var node = AddNode(r => r.SetParticleEffect(effect));
            node.Position = new Vector3(1, 2, 3);
            // The wait needs the first emitter to have live particles, not only a loaded node,
            // because the counts compared below would otherwise all be zero.
            TestHost.FramesUntil(() => node.IsLoaded && effect.Emitters[0].ActiveParticlesCount > 0);

            var draws = Draws(texture);
            // Expects one draw per emitter, in emitter order, each holding six indices per live
            // particle: the first emitter with 2 live particles needs 12 indices.
            Assert.Equal(effect.Emitters.Select(e => e.ActiveParticlesCount * 6), draws.Select(d => d.IndexCount));
            foreach (var d in draws)
                for (var q = d.StartIndex / 6 * 4; q < (d.StartIndex + d.IndexCount) / 6 * 4; q += 4)
                {
                    var v = Enumerable.Range(q, 4).Select(i => Read(d, i, 0)).ToArray();
                    var centre = (v[0] + v[1] + v[2] + v[3]) / 4;
                    // Every quad must be centred on the node position (1, 2, 3) within 1e-4.
                    Assert.True(V3.Distance(new V3(1, 2, 3), centre) < 1e-4f);
                    // The quad's normal, from two of its edges, crossed with the direction from
                    // its centre to the camera at (0, 0, -5) must be near zero, so the two are
                    // parallel and the quad faces the camera line.
                    Assert.True(V3.Cross(V3.Normalize(V3.Cross(v[1] - v[0], v[2] - v[0])), V3.Normalize(new V3(0, 0, -5) - centre)).Length() < 1e-4f);
                }
            var world = Matrix.Translation(new Vector3(1, 0, 0));
            // No assertion follows, so the test only needs this call to return without throwing
            // after the draws.
            effect.SetFinalWorld(ref world); // triggered at a position only: no proxies
        }

        [Fact]
        public void AnEmitterAddedToARendererWithoutAnEffectIsDrawn()
        {
            var texture = Start("ParticleTests/spark.png");
            // Uses AddEmitter instead of SetParticleEffect, and expects one draw sampling the
            // texture.
            var node = AddNode(r => r.AddEmitter(new PointEmitter { ParticleTexture = texture, Budget = 2, Term = 100 }));
            TestHost.FramesUntil(() => node.IsLoaded);
            Assert.Single(Draws(texture));
        }

        [Fact]
        public void ParticlesTriggeredThroughAProxyAreDrawnAtItsWorldInTheirColour()
        {
            var texture = Start("ParticleTests/spark.png");
            var effect = new ParticleEffect();
            effect.Emitters.Add(new PointEmitter { ParticleTexture = texture, Budget = 2, Term = 100, ReleaseColour = new Color4(1, 0.6f, 0.2f, 1) });
            var node = AddNode(r => r.SetParticleEffect(effect));
            // With emitting off, the only particles come from the proxy trigger below, so every
            // drawn corner belongs to it.
            node.Emitting = false;
            TestHost.FramesUntil(() => node.IsLoaded);
            effect.Trigger(new ParticleEffectProxy { World = Matrix.Translation(new Vector3(4, 0, 0)) });

            var draw = Assert.Single(Draws(texture));
            var corners = Enumerable.Range(0, 4).Select(i => Read(draw, i, 0)).ToArray();
            Assert.True(V3.Distance(new V3(4, 0, 0), (corners[0] + corners[1] + corners[2] + corners[3]) / 4) < 1e-4f);
            // Vertex 0's bytes 16 to 31 are read as four floats and must equal the release colour
            // exactly.
            Assert.Equal(new[] { 1f, 0.6f, 0.2f, 1 }, MemoryMarshal.Cast<byte, float>(draw.VertexData.AsSpan(16, 16)).ToArray());
        }

        [Fact]
        public void ANullEffectDrawsNothingAndFramesGoOn()
        {
            var texture = Start("ParticleTests/spark.png");
            var nodes = Enumerable.Range(0, 2).Select(_ =>
            {
                var effect = new ParticleEffect();
                effect.Emitters.Add(new PointEmitter { ParticleTexture = texture, Budget = 2, Term = 100 });
                return AddNode(r => r.SetParticleEffect(effect));
            }).ToArray();
            // Waiting for two matching draws ensures that both renderers have drawn at least once
            // before the first one loses its effect.
            TestHost.FramesUntil(() => nodes.All(n => n.IsLoaded) && Draws(texture).Length == 2);

            ((ParticleRenderer)nodes[0].Renderer).SetParticleEffect((ParticleEffect)null);
            // The present count is taken after the first renderer's effect is set to null. Each of
            // the next two Draws calls runs one frame, so the count must rise by exactly 2 while
            // only the other node is drawn.
            var swapChain = SharpDX.ComObject.As<ISwapChainPanelNative>(TestHost.Page.Panel).SwapChain;
            var presents = swapChain.PresentCount;
            Assert.Single(Draws(texture));
            Assert.Single(Draws(texture));
            Assert.Equal(presents + 2, swapChain.PresentCount);
        }

        [Fact]
        public void EffectFileLoadsAnEmptyEffectLoadsAndParticlesAgeOutAfterTheirTerm()
        {
            var texture = Start("ParticleTests/fx/p_spark.png");
            Json("empty", "{'Emitters':[]}");
            // The first emitter sets no Budget, and its colour green and Cylindrical style come
            // from the file. Its Term of 0.5 is short next to the second's 60. Both emitters name
            // spark.png, while the written file is p_spark.png, so ForceAssetPrefix must be
            // applied to find it.
            Json("burst", "{'ForceAssetPrefix':'p_','Emitters':[{'Texture':'spark.png','Term':0.5,'ReleaseQuantity':3," +
                "'ReleaseColour':[0,1,0,1],'BillboardStyle':'Cylindrical'},{'Texture':'spark.png','Budget':7,'Term':60}]}");
            var empty = AddNode(r => r.SetParticleEffect("ParticleTests/fx/empty.json"));
            var node = AddNode(r => r.SetParticleEffect("ParticleTests/fx/burst.json"));
            TestHost.FramesUntil(() => empty.IsLoaded && node.IsLoaded);
            TestHost.Frames(2);

            var emitters = ((ParticleRenderer)node.Renderer).ParticleEffect.Emitters;
            // The first emitter, with no Budget in the file, comes out with 5.
            Assert.Equal(new[] { 5, 7 }, emitters.Select(e => e.Budget));
            // The colour [0,1,0,1] is packed with alpha in the top byte and green in the next. Red
            // and blue are both zero, so this value does not tell which of them sits lowest.
            Assert.Equal(0xFF00FF00u, emitters[0].Particles[0].Colour);

            node.Emitting = false;
            // Sleeping 600 ms outlasts the first emitter's 0.5 term but not the second's 60, so
            // after two more frames only the second emitter's particles remain and a single draw
            // is left.
            Thread.Sleep(600);
            TestHost.Frames(2);
            Assert.Equal(0, emitters[0].ActiveParticlesCount);
            Assert.Equal(emitters[1].ActiveParticlesCount * 6, Assert.Single(Draws(texture)).IndexCount);
        }

        [Fact]
        public void AnEffectLoadedAsAResourceFindsItsTexturesBesideItsFile()
        {
            var texture = Start("ParticleTests/fx/p_spark.png");
            Json("ring", "{'ForceAssetPrefix':'p_','Emitters':[{'Texture':'spark.png','Term':100}]}");
            // Loads the file directly through ParticleEffectResourceLoader, so the texture name
            // must be resolved in ParticleTests/fx beside the JSON and given the p_ prefix.
            var package = TestHost.Load("ParticleTests/fx/ring.json", null, typeof(ParticleEffectResourceLoader)).Read<ParticleEffectResourcePackage>();
            // The node gets the copy that DeepCopy returns, not the effect held by the package.
            var node = AddNode(r => r.SetParticleEffect(package.Effect.DeepCopy()));
            TestHost.FramesUntil(() => node.IsLoaded);
            Assert.Single(Draws(texture));
        }

        private static string Start(string texture)
        {
            TestHost.Start();
            // The camera sits at z = -5, the point the camera-facing check in the first test
            // measures towards.
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { Position = new Vector3(0, 0, -5) });
            // Returns the written path, which the tests also use as the texture's resource id in
            // Draws.
            return TestHost.Write(texture, TestData.Png(16, 16, (x, y) => 0xFFFFFFFF));
        }

        private static ParticleNode AddNode(Action<ParticleRenderer> setEffect)
        {
            var factory = EngineManagers.ImplementationFactory;
            var node = new ParticleNode { Material = factory.NewMaterial(MaterialImplementationType.Particle) };
            // The effect or emitter is set on the renderer before the renderer is attached to the
            // node and the node joins the scene.
            var renderer = (ParticleRenderer)factory.NewParticleRenderer(ParticleRendererImplementationType.Quad, node, 10);
            setEffect(renderer);
            node.Renderer = renderer;
            TestHost.Scene.AddNode(node);
            return node;
        }

        /// <summary>
        /// Single quotes are swapped for double quotes, so the JSON can be written inside C#
        /// strings without escapes.
        /// </summary>
        private static void Json(string name, string text) => TestHost.Write("ParticleTests/fx/" + name + ".json", Encoding.UTF8.GetBytes(text.Replace('\'', '"')));

        private static DrawRecord[] Draws(string texture)
        {
            // Each call to Draws renders one new frame, so two calls in a row cover two frames.
            var view = EngineManagers.Resources.GetResource(texture).Read<Texture2DResourcePackage>().ShaderResourceView;
            // Draws without pixel shader resources are skipped by the null-conditional, and the
            // others match only when their first resource is this texture's view.
            return TestHost.DrawOneFrame().Where(d => d.PixelShaderResources?[0] == view).ToArray();
        }

        // VertexPositionColorTexture: position at 0, colour at 16.
        internal static V3 Read(DrawRecord draw, int vertex, int offset) => MemoryMarshal.Read<V3>(draw.VertexData.AsSpan(vertex * draw.VertexBuffer.Stride + offset));
    }
}
