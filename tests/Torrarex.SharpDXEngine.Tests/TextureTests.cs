/*
 * Loads generated PNG and hand-built DDS, atlas and auto-atlas files through the resource system,
 * then checks the resulting Texture2DResourcePackage. The checks cover pixel data, mip generation,
 * collision maps, failing loads, and the frames texture atlases give a TexturedMaterial. Load
 * writes a file under TextureTests/ and returns the loaded package. Pixel and Filled describe one
 * 12 × 8 image, and Hits turns any per-pixel test into a 96-character string, so collision answers
 * are compared with the image pixel by pixel.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Torrarex.GameEngine.Core;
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
        // 12x8, opaque only in 4x4 cell (1,1): 3 cells a row, bit 4 set
        private static uint Pixel(int x, int y) => (uint)(x * 16 << 24 | y * 16 << 16 | 0x80 << 8) | (Filled(x, y) ? 255u : 0u);

        private static bool Filled(int x, int y) => x >= 4 && x < 8 && y >= 4 && y < 8;

        [Fact]
        public void PngAndDdsBecomeTexturesWithCollisionMapAndMips()
        {
            TestHost.Start();
            // A 148-byte DDS: header fields are written little-endian at fixed offsets, followed
            // by 16 bytes of pixel data at offset 128.
            var dds = new byte[148];
            foreach (var (at, v) in new[] { (0, 0x20534444), (4, 124), (8, 0x21007), (12, 2), (16, 2), (28, 2), (76, 32), (80, 0x41), (88, 32), (92, 0xFF), (96, 0xFF00), (100, 0xFF0000), (104, -0x1000000) })
                BitConverter.GetBytes(v).CopyTo(dds, at);
            var rgba = new byte[] { 10, 20, 30, 255, 12, 20, 30, 255, 10, 22, 30, 255, 12, 22, 30, 255 };
            rgba.CopyTo(dds, 128);

            // The generated collision map must answer exactly where the image is opaque.
            var png = Load("grid.png", TestData.Png(12, 8, Pixel), new TextureLoadingOptions { GenerateCollionMap = true });
            var mipped = Load("t.dds", dds);
            mipped.ForceGenerateMipMaps();

            Assert.Same(png.Texture, png.ShaderResourceView.Resource);
            // Texture data is the pixels row by row. Reverse turns BitConverter's little-endian
            // bytes of each uint into R, G, B, A order.
            Assert.Equal(Enumerable.Range(0, 96).SelectMany(i => BitConverter.GetBytes(Pixel(i % 12, i / 12)).Reverse()), png.Texture.Data);
            Assert.Equal(Hits(Filled), Hits(png.CheckCollisionBit));
            // The first level keeps the 16 given bytes. The bytes after them, produced by mip
            // generation, are only checked to differ from four zero bytes.
            Assert.Equal(rgba, mipped.Texture.Data.Take(16));
            Assert.NotEqual(new byte[4], mipped.Texture.Data.Skip(16));
        }

        [Fact]
        public void AGivenOrUpdatedCollisionMapAnswersByFourPixelCells()
        {
            TestHost.Start();
            // The given map is one byte with bit 4 set. With 3 cells a row, cell 4 is row 1,
            // column 1, covering pixels 4 to 7 in both directions, the same area as Filled.
            var given = Load("given.png", TestData.Png(12, 8, Pixel), new TextureLoadingOptions { CollisionMapData = new byte[] { 0x10 } });
            var updated = Load("updated.png", TestData.Png(12, 8, Pixel));
            // Rebuilds the collision map from the loaded pixels.
            updated.UpdateColisionData();
            // Auto-atlas bytes: an entry count, then the entry name and source image, each as an
            // int length and ASCII chars, then four ushort values that the atlas test below shows
            // to be x, y, width and height.
            Load("given.autoatlas", Bytes(w =>
            {
                w.Write((ushort)1);
                w.Write(4); w.Write("cell".ToCharArray());
                w.Write(9); w.Write("given.png".ToCharArray());
                Array.ForEach(new ushort[] { 4, 4, 4, 4 }, w.Write);
            }));
            // Updating the collision data of a sub-texture runs here without an assertion.
            TestHost.Load("TextureTests/cell").Read<Texture2DResourcePackage>().UpdateColisionData();

            Assert.Equal(Hits(Filled), Hits(given.CheckCollisionBit));
            Assert.Equal(Hits(Filled), Hits(updated.CheckCollisionBit));
        }

        [Fact]
        public void AnUndecodableImageFailsOnTheHostContext()
        {
            TestHost.Start();
            var host = new SoundTests.HostContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(host);
            // An 8-byte stream with a .JXR extension fails to decode, and the failure is posted to
            // the host context.
            new StreamLoader().Load();
            SynchronizationContext.SetSynchronizationContext(previous);

            Assert.NotNull(host.Error);
        }

        [Fact]
        public void AFileInUseLoadsNoTexture()
        {
            TestHost.Start();
            var path = TestHost.Write("TextureTests/busy.png", TestData.Png(2, 2, (_, _) => ~0u));
            // FileShare.None holds the file exclusively during the load, so Read gives null.
            using (File.Open(Path.Combine(AppContext.BaseDirectory, path), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Null(TestHost.Load(path).Read<Texture2DResourcePackage>());
        }

        [Fact]
        public void TheMaterialFrameFollowsTheAtlasControllerAndAutoAtlasesMakeSubTextures()
        {
            TestHost.Start();
            var sheet = Load("sheet.png", TestData.Png(6, 4, (_, _) => ~0u));
            // The 6 × 4 sheet is used three ways. The .atlas bytes give frame 0 as (0, 0, 2, 2)
            // and frame 1 as (4, 2, 2, 2), as checked below.
            var packed = Sheet(m => m.SetTextureAtlas(TestHost.Write("TextureTests/frames.atlas", Bytes(w => Array.ForEach(new ushort[] { 2, 0, 0, 2, 2, 4, 2, 2, 2 }, w.Write)))));
            // After a line naming the sheet, each line gives a name, x, y, width and height,
            // separated by tabs or spaces.
            var cheetah = Sheet(m => m.SetPackedAnimationTextureAtlas(TestHost.Write("TextureTests/frames.cheetah",
                System.Text.Encoding.ASCII.GetBytes("textures: sheet.png\nf0\t0\t0\t2\t2\t0\nf1 4 2 2 2\n"))));
            // Uniform 2 × 2 cells on a 6 × 4 sheet give 3 columns and 2 rows, so frame 5 is column
            // 2, row 1, at (4, 2).
            var uniform = Sheet(m => m.SetTextureAtlas(new UniformTextureAtlasData(2, 2)));
            var materials = new[] { packed, cheetah, uniform };
            // The cheetah atlas data loads asynchronously, so frames also run until it is present.
            TestHost.FramesUntil(() => TestHost.Scene.Nodes.OfType<SpriteNode>().All(n => n.IsLoaded) && cheetah.TextureAtlas.Data != null);
            Assert.Equal(new Rectangle(0, 0, 2, 2), Frame(packed));

            packed.TextureAtlas.Frame = 1;
            cheetah.TextureAtlas.Frame = 1;
            uniform.TextureAtlas.Frame = 5;

            Assert.All(materials, m => Assert.Equal(new Rectangle(4, 2, 2, 2), Frame(m)));
            // For −2, both two-frame atlases give frame 0, and the six-frame uniform atlas gives
            // (2, 2), which is frame 4 when counted back from the end.
            Array.ForEach(materials, m => m.TextureAtlas.Frame = -2);
            Assert.Equal(new[] { new Rectangle(0, 0, 2, 2), new Rectangle(0, 0, 2, 2), new Rectangle(2, 2, 2, 2) }, materials.Select(Frame));
            // Passing null removes the atlas.
            cheetah.SetPackedAnimationTextureAtlas(null);
            Assert.Null(cheetah.TextureAtlas);

            Load("parts.autoatlas", Bytes(w =>
            {
                w.Write((ushort)1);
                w.Write(5); w.Write("right".ToCharArray());
                w.Write(9); w.Write("sheet.png".ToCharArray());
                Array.ForEach(new ushort[] { 4, 2, 2, 2 }, w.Write);
            }));
            // The part loads by its entry name, keeps its rectangle as BaseFrame and shares the
            // sheet's view.
            var part = TestHost.Load("TextureTests/right").Read<Texture2DResourcePackage>();
            Assert.Equal(new Rectangle(4, 2, 2, 2), part.BaseFrame);
            Assert.Same(sheet.ShaderResourceView, part.ShaderResourceView);
            // Releasing the part must leave the shared view undisposed.
            EngineManagers.Resources.ReleaseResource("TextureTests/right");
            Assert.False(sheet.ShaderResourceView.IsDisposed);
        }

        /// <summary>
        /// Writes the file under TextureTests/ and blocks until it has loaded; options may be null.
        /// </summary>
        private static Texture2DResourcePackage Load(string name, byte[] data, TextureLoadingOptions options = null) =>
            TestHost.Load(TestHost.Write("TextureTests/" + name, data), options).Read<Texture2DResourcePackage>();

        private static TexturedMaterial Sheet(Action<TexturedMaterial> setAtlas)
        {
            var node = new SpriteNode("TextureTests/sheet.png");
            // The atlas is set on the material before the node is added to the scene.
            setAtlas((TexturedMaterial)node.Material);
            TestHost.Scene.AddNode(node);
            return (TexturedMaterial)node.Material;
        }

        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            write(new BinaryWriter(stream));
            return stream.ToArray();
        }

        private static Rectangle Frame(TexturedMaterial material)
        {
            material.GetTextureFrame(out var frame);
            return frame;
        }

        private static string Hits(Func<int, int, bool> filled) =>
            string.Concat(Enumerable.Range(0, 96).Select(i => filled(i % 12, i / 12) ? '1' : '0'));

        private class StreamLoader : TextureResourceLoader
        {
            /// <summary>
            /// Exposes LoadResource so a stream in memory can be loaded without a file.
            /// </summary>
            public StreamLoader() : base(TestHost.RenderManager.Devices) { }

            public void Load() => LoadResource(new MemoryStream(new byte[] { 0x49, 0x49, 0xBC, 1, 0, 0, 0, 0 }), "x", ".JXR", null, null);
        }
    }
}
