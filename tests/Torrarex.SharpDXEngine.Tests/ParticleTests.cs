using System;
using System.Linq;
using System.Text;
using System.Threading;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Particles.Mercury;
using Torrarex.GameEngine.Particles.Mercury.Emitters;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Renderers.Particles.Mercury;
using Torrarex.SharpDXEngine.Rendering.Textures;
using SharpDX.Direct3D11;
using Xunit;
using V3 = System.Numerics.Vector3;

namespace Torrarex.SharpDXEngine.Tests
{
    public class ParticleTests
    {
        [Fact]
        public void QuadParticlesDrawOneCameraFacingQuadPerLiveParticleOfEachEmitter()
        {
            TestHost.Start();
            var texture = TestHost.Write("ParticleTests/spark.png", TestData.Png(16, 16, (x, y) => 0xFFFFFFFF));
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { Position = new Vector3(0, 0, -5) });
            var effect = new ParticleEffect();
            effect.Emitters.Add(new PointEmitter { ParticleTexture = texture, Budget = 40, ReleaseQuantity = 2, Term = 100, ReleaseScale = 0.5f, ReleaseColour = new Color4(1, 0, 0, 1) });
            effect.Emitters.Add(new PointEmitter { ParticleTexture = texture, Budget = 40, ReleaseQuantity = 3, Term = 100 });
            var node = AddParticleNode(r => r.SetParticleEffect(effect), 100);
            node.Position = new Vector3(1, 2, 3);
            TestHost.FramesUntil(() => node.IsLoaded && effect.Emitters[0].ActiveParticlesCount > 0);

            var draws = ParticleDraws(TestHost.DrawOneFrame(), texture);

            Assert.Equal(2, draws.Length);
            for (var e = 0; e < 2; e++)
            {
                var emitter = effect.Emitters[e];
                Assert.Equal(emitter.ActiveParticlesCount * 6, draws[e].IndexCount);
                var first = draws[e].StartIndex / 6 * 4;
                for (var q = 0; q < emitter.ActiveParticlesCount; q++)
                {
                    var v = Enumerable.Range(first + q * 4, 4).Select(i => Read(draws[e], i, 0)).ToArray();
                    var centre = (v[0] + v[1] + v[2] + v[3]) / 4;
                    Assert.True(V3.Distance(new V3(1, 2, 3), centre) < 1e-4f);
                    var facing = V3.Normalize(V3.Cross(v[1] - v[0], v[2] - v[0]));
                    Assert.True(V3.Cross(facing, V3.Normalize(new V3(0, 0, -5) - centre)).Length() < 1e-4f);
                    Assert.Equal(emitter.ReleaseScale * Math.Sqrt(2), V3.Distance(v[0], v[1]), 4);
                }
            }
            Assert.Equal(new V3(1, 0, 0), Read(draws[0], draws[0].StartIndex / 6 * 4, 16));
        }

        [Fact]
        public void EffectFileLoadsEmittersAnEmptyEffectLoadsAndParticlesAgeOutAfterTheirTerm()
        {
            TestHost.Start();
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { Position = new Vector3(0, 0, -5) });
            TestHost.Write("ParticleTests/fx/p_spark.png", TestData.Png(2, 2, (x, y) => 0xFFFFFFFF));
            Json("ParticleTests/fx/empty.json", "{'Emitters':[]}");
            Json("ParticleTests/fx/burst.json", "{'ForceAssetPrefix':'p_','Emitters':[" +
                "{'Texture':'spark.png','Term':0.2,'ReleaseQuantity':3,'ReleaseColour':[0,1,0,1],'BillboardStyle':'Cylindrical'}," +
                "{'Texture':'spark.png','Budget':7,'Term':60}]}");
            var empty = AddParticleNode(r => r.SetParticleEffect("ParticleTests/fx/empty.json"), 10);
            var node = AddParticleNode(r => r.SetParticleEffect("ParticleTests/fx/burst.json"), 10);
            TestHost.FramesUntil(() => empty.IsLoaded && node.IsLoaded);
            TestHost.Frames(2);

            Assert.Empty(((ParticleRenderer)empty.Renderer).ParticleEffect.Emitters);
            var emitters = ((ParticleRenderer)node.Renderer).ParticleEffect.Emitters;
            Assert.Equal(new[] { 5, 7 }, emitters.Select(e => e.Budget));
            Assert.Equal("ParticleTests/fx/p_spark.png", emitters[0].TextureResourcePath);
            Assert.Equal(BillboardStyle.Cylindrical, emitters[0].BillboardStyle);
            Assert.Equal(0xFF00FF00u, emitters[0].Particles[0].Colour);
            Assert.True(emitters[0].ActiveParticlesCount > 0);

            node.Emitting = false;
            Thread.Sleep(300);
            TestHost.Frames(2);
            Assert.Equal(0, emitters[0].ActiveParticlesCount);
            var draw = Assert.Single(ParticleDraws(TestHost.DrawOneFrame(), "ParticleTests/fx/p_spark.png"));
            Assert.Equal(emitters[1].ActiveParticlesCount * 6, draw.IndexCount);
        }

        private static ParticleNode AddParticleNode(Action<ParticleRenderer> setEffect, int maxParticles)
        {
            var node = new ParticleNode();
            var renderer = (ParticleRenderer)EngineManagers.ImplementationFactory.NewParticleRenderer(ParticleRendererImplementationType.Quad, node, maxParticles);
            setEffect(renderer);
            node.Renderer = renderer;
            node.Material = EngineManagers.ImplementationFactory.NewMaterial(MaterialImplementationType.Particle);
            TestHost.Scene.AddNode(node);
            return node;
        }

        private static void Json(string path, string text) => TestHost.Write(path, Encoding.UTF8.GetBytes(text.Replace('\'', '"')));

        private static DrawRecord[] ParticleDraws(DrawRecord[] draws, string texture)
        {
            var view = EngineManagers.Resources.GetResource(texture).Read<Texture2DResourcePackage>().ShaderResourceView;
            return draws.Where(d => d.PixelShaderResources?[0] == view).ToArray();
        }

        // x, y, z of the float4 at the byte offset within vertex i (VertexPositionColorTexture, 40 bytes).
        private static V3 Read(DrawRecord draw, int vertex, int offset)
        {
            var at = vertex * draw.VertexBuffer.Stride + offset;
            return new V3(BitConverter.ToSingle(draw.VertexData, at), BitConverter.ToSingle(draw.VertexData, at + 4), BitConverter.ToSingle(draw.VertexData, at + 8));
        }
    }
}
