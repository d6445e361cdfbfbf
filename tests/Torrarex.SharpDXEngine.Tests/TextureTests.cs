using System;
using System.IO;
using System.Linq;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Textures;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class TextureTests
    {
        // 12x8: opaque only in the 4x4 cell at (1,1), so the map is 3 cells a row with bit 4 set.
        private static uint Pixel(int x, int y) => (uint)(x * 16 << 24 | y * 16 << 16 | 0x80 << 8) | (Filled(x, y) ? 255u : 0u);

        private static bool Filled(int x, int y) => x >= 4 && x < 8 && y >= 4 && y < 8;

        [Fact]
        public void PngBecomesATextureWithAGeneratedCollisionMap()
        {
            TestHost.Start();
            var path = TestHost.Write("TextureTests/grid.png", TestData.Png(12, 8, Pixel));

            var texture = TestHost.Load(path, new TextureLoadingOptions { GenerateCollionMap = true }).Read<Texture2DResourcePackage>();

            Assert.Equal((12, 8), (texture.Width, texture.Height));
            Assert.Same(texture.Texture, texture.ShaderResourceView.Resource);
            var rgba = Enumerable.Range(0, 96).SelectMany(i => BitConverter.GetBytes(Pixel(i % 12, i / 12)).Reverse()).ToArray();
            Assert.Equal(rgba, texture.Texture.Data);
            Assert.Equal(Hits(Filled), Hits(texture.CheckCollisionBit));
        }

        [Fact]
        public void AGivenOrUpdatedCollisionMapAnswersByFourPixelCells()
        {
            TestHost.Start();
            var png = TestData.Png(12, 8, Pixel);
            var given = TestHost.Load(TestHost.Write("TextureTests/given.png", png), new TextureLoadingOptions { CollisionMapData = new byte[] { 0x10 } }).Read<Texture2DResourcePackage>();
            var updated = TestHost.Load(TestHost.Write("TextureTests/updated.png", png)).Read<Texture2DResourcePackage>();
            Assert.True(updated.CheckCollisionBit(0, 0));

            updated.UpdateColisionData();

            Assert.Equal(Hits(Filled), Hits(given.CheckCollisionBit));
            Assert.Equal(Hits(Filled), Hits(updated.CheckCollisionBit));
        }

        [Fact]
        public void DdsAndBmpLoadAndMipsAreGenerated()
        {
            TestHost.Start();
            var bmp = new BinaryWriter(new MemoryStream());
            bmp.Write((byte)'B'); bmp.Write((byte)'M'); bmp.Write(70); bmp.Write(0); bmp.Write(54);
            foreach (var v in new[] { 40, 2, 2, 0x180001, 0, 16, 0, 0, 0, 0 })
                bmp.Write(v);
            foreach (var y in new[] { 1, 0 })
                bmp.Write(new byte[] { 30, (byte)(20 + 2 * y), 10, 30, (byte)(20 + 2 * y), 12, 0, 0 });
            var dds = new byte[148];
            foreach (var (at, v) in new[] { (0, 0x20534444), (4, 124), (8, 0x21007), (12, 2), (16, 2), (28, 2), (76, 32), (80, 0x41), (88, 32), (92, 0xFF), (96, 0xFF00), (100, 0xFF0000), (104, unchecked((int)0xFF000000)) })
                BitConverter.GetBytes(v).CopyTo(dds, at);
            var rgba = new byte[] { 10, 20, 30, 255, 12, 20, 30, 255, 10, 22, 30, 255, 12, 22, 30, 255 };
            rgba.CopyTo(dds, 128);

            var fromBmp = TestHost.Load(TestHost.Write("TextureTests/t.bmp", ((MemoryStream)bmp.BaseStream).ToArray())).Read<Texture2DResourcePackage>();
            var fromDds = TestHost.Load(TestHost.Write("TextureTests/t.dds", dds)).Read<Texture2DResourcePackage>();
            fromDds.ForceGenerateMipMaps();

            Assert.Equal(rgba, fromBmp.Texture.Data);
            Assert.Equal(rgba.Concat(new byte[] { 11, 21, 30, 255 }), fromDds.Texture.Data);
        }

        [Fact]
        public void UnsupportedImagesAreRefusedNamingTheFormat()
        {
            TestHost.Start();
            var noLoader = Assert.Throws<NotSupportedException>(() => TestHost.Load(TestHost.Write("TextureTests/t.gif", new byte[] { 0x47, 0x49, 0x46, 0x38 })));
            Assert.Contains(".gif", noLoader.Message);
            var loader = new StreamLoader();
            var noDecoder = Assert.Throws<NotSupportedException>(() => loader.Load(new MemoryStream(new byte[] { 0x49, 0x49, 0xBC, 1, 0, 0, 0, 0 })));
            Assert.Contains("JPEG XR", noDecoder.Message);
        }

        private static string Hits(Func<int, int, bool> filled) =>
            string.Concat(Enumerable.Range(0, 96).Select(i => filled(i % 12, i / 12) ? '1' : '0'));

        private class StreamLoader : TextureResourceLoader
        {
            public StreamLoader() : base(TestHost.RenderManager.Devices)
            {
            }

            public void Load(Stream stream) => LoadResource(stream, "x", ".JXR", null, null);
        }
    }
}
