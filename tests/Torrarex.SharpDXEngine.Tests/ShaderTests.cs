/*
 * Checks that resource packs load compiled shaders by declared type. The type names match
 * regardless of case, a vertex shader file yields only a VertexShader and a pixel shader file
 * yields only a PixelShader. Releasing either resource disposes its device shader, and an
 * unsupported type makes Load throw NotSupportedException.
 */
using System;
using System.Collections.Concurrent;
using Torrarex.GameEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.Win10.Core.Storage.Obsolete;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class ShaderTests
    {
        [Fact]
        public void AResourcePackLoadsVertexAndPixelShaders()
        {
            TestHost.Start();
            var pack = EngineManagers.ImplementationFactory.NewResourcePack();
            pack.AddResource("VertexShader", TestHost.Write("ShaderTests/a.vso", new byte[] { 1, 2 }));
            // The all-caps type name must still be accepted.
            pack.AddResource("PIXELSHADER", TestHost.Write("ShaderTests/a.pso", new byte[] { 3 }));
            var loaded = new ConcurrentDictionary<string, ShaderResourcePackage>();

            // Callbacks are keyed by resource id, which is the written path.
            pack.Load(FileSource.Installation, (id, handle) => loaded[id] = handle.Read<ShaderResourcePackage>());

            // The callbacks can run off this thread, so results go into a concurrent dictionary
            // until both have arrived.
            TestHost.FramesUntil(() => loaded.Count == 2);
            var (vertex, pixel) = (loaded["ShaderTests/a.vso"], loaded["ShaderTests/a.pso"]);
            // The bytecode must equal the file's bytes unchanged.
            Assert.Equal(("1,2", true, false), (string.Join(",", vertex.Bytecode), vertex.VertexShader != null, vertex.PixelShader != null));
            Assert.Equal(("3", false, true), (string.Join(",", pixel.Bytecode), pixel.VertexShader != null, pixel.PixelShader != null));

            // Releasing them releases the device shaders.
            EngineManagers.Resources.ReleaseResource("ShaderTests/a.vso");
            EngineManagers.Resources.ReleaseResource("ShaderTests/a.pso");
            Assert.Equal((true, true), (vertex.VertexShader.IsDisposed, pixel.PixelShader.IsDisposed));
        }

        [Fact]
        public void AResourcePackRefusesAnUnknownType()
        {
            TestHost.Start();
            var pack = EngineManagers.ImplementationFactory.NewResourcePack();
            pack.AddResource("GeometryShader", TestHost.Write("ShaderTests/a.gso", new byte[] { 1 }));

            var error = Assert.Throws<NotSupportedException>(() => pack.Load(FileSource.Installation, (id, handle) => { }));

            // The message carries the type name in upper case.
            Assert.Contains("GEOMETRYSHADER", error.Message);
        }
    }
}
