// Acts as the UWP host for the tests: a page with a SwapChainPanel, frames raised by hand, and test data
// written into the install folder (the program's base directory).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SharpDX.Direct3D11;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Scenes;
using Torrarex.SharpDXEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.RenderLists;
using Torrarex.Win10.Core.GameRender;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrarex.SharpDXEngine.Tests
{
    /// <summary>
    /// Serves as the game's page: the engine renders into the panel it exposes as RenderPanel.
    /// </summary>
    public class TestPage : IGameRenderer
    {
        public SwapChainPanel Panel { get; } = new SwapChainPanel();

        public object RenderPanel => Panel;
    }

    /// <summary>One running game per test; the previous one is disposed when the next starts.</summary>
    public static class TestHost
    {
        /// <summary>
        /// The single running game, replaced by each Start.
        /// </summary>
        private static SwapChainPanelGame _game;

        public static SwapChainPanelGame Game => _game;

        public static TestPage Page { get; private set; }

        public static Scene Scene => _game.Scene;

        public static RenderManager RenderManager => (RenderManager)EngineManagers.RenderManager;

        public static DeviceContext Context3D => RenderManager.Devices.Context3D;

        public static SwapChainPanelGame Start(GuiRenderingSystemTypes gui = GuiRenderingSystemTypes.Direct2D, IRenderNodeSorter sorter = null)
        {
            // Each Start disposes the shared game, so tests cannot overlap; the assembly attribute
            // above turns off parallel test runs.
            _game?.Dispose();
            _game = new SwapChainPanelGame();
            Page = new TestPage();
            _game.Initialize(Page, gui, EngineThreadLocation.MainThread, 44100, sorter);
            return _game;
        }

        /// <summary>Raises CompositionTarget.Rendering count times, as XAML does once per frame.</summary>
        public static void Frames(int count = 1)
        {
            // The 5 ms pause after each frame gives asynchronous loads time to progress between
            // frames.
            for (var i = 0; i < count; i++)
            {
                CompositionTarget.RaiseRendering();
                Thread.Sleep(5);
            }
        }

        /// <summary>Raises frames until the condition holds (resources load asynchronously).</summary>
        public static void FramesUntil(Func<bool> condition, int max = 200)
        {
            // Stops as soon as the condition holds. The assert checks it once more, so a timeout
            // fails with the frame limit in the message.
            for (var i = 0; i < max && !condition(); i++)
                Frames();
            Assert.True(condition(), "condition not reached within " + max + " frames");
        }

        /// <summary>Draw records of the frame raised by this call.</summary>
        public static DrawRecord[] DrawOneFrame()
        {
            // Cleared first so the result holds only this frame's records.
            Context3D.DrawRecords.Clear();
            Frames();
            return Context3D.DrawRecords.ToArray();
        }

        public static ResourceHandle Load(string path, object options = null, Type loaderType = null)
        {
            // Set by the creation callback. The caller blocks on done until the callback runs, and
            // the test fails after 5 s.
            ResourceHandle result = null;
            var done = new ManualResetEventSlim();
            // Plain CreateResource is used only when neither options nor a loader type is given.
            // Otherwise the path is passed as both of the first two arguments.
            if (options == null && loaderType == null)
                EngineManagers.Resources.CreateResource(path, FileSource.Assets, (id, handle) => { result = handle; done.Set(); });
            else
                EngineManagers.Resources.CreateResourceWithOptions(path, path, loaderType, options, FileSource.Assets, (id, handle) => { result = handle; done.Set(); });
            Assert.True(done.Wait(5000), "resource " + path + " did not load");
            return result;
        }

        /// <summary>Writes a test data file into the install folder and returns its relative path.</summary>
        public static string Write(string relativePath, byte[] content)
        {
            var full = Path.Combine(AppContext.BaseDirectory, relativePath);
            // Creates any missing folders and overwrites an existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, content);
            return relativePath;
        }
    }

    /// <summary>Small files made by hand.</summary>
    public static class TestData
    {
        /// <summary>An uncompressed RGBA PNG (stored deflate blocks).</summary>
        public static byte[] Png(int width, int height, Func<int, int, uint> rgba)
        {
            var raw = new MemoryStream();
            for (var y = 0; y < height; y++)
            {
                // Each scanline starts with filter byte 0, so rows hold raw pixel bytes; a 12 × 8
                // image gives 8 × (1 + 48) = 392 bytes.
                raw.WriteByte(0);
                for (var x = 0; x < width; x++)
                {
                    var c = rgba(x, y);
                    // The uint is split high byte first, so 0xRRGGBBAA is written as R, G, B, A.
                    raw.Write(new[] { (byte)(c >> 24), (byte)(c >> 16), (byte)(c >> 8), (byte)c });
                }
            }
            var z = new MemoryStream();
            // leaveOpen true keeps z open after the zlib stream is disposed, and that dispose
            // flushes the compressed data into z.
            using (var zl = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal, true))
                zl.Write(raw.ToArray());
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            WriteBig(header, 0, width);
            WriteBig(header, 4, height);
            // IHDR holds big-endian width and height, then bit depth 8 and colour type 6, which is
            // RGBA in the PNG format. Compression, filter and interlace stay 0.
            header[8] = 8;
            header[9] = 6;
            // Chunks go in the order PNG requires: header, image data, then end.
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>16-bit mono PCM with a 44-byte header.</summary>
        public static byte[] Wav(int sampleRate, double seconds)
        {
            // Truncates to whole samples: 22050 × 0.1 gives 2205 samples and 4410 data bytes.
            var samples = (int)(sampleRate * seconds);
            var data = samples * 2;
            var w = new BinaryWriter(new MemoryStream());
            // The RIFF size counts everything after its own field, 36 header bytes plus data, so
            // the file is 44 + data bytes long.
            w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVE".ToCharArray());
            // A 16-byte fmt chunk: PCM format 1 and one channel, then the sample rate, a byte rate
            // of 2 per sample, block align 2 and 16 bits.
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(sampleRate); w.Write(sampleRate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(data);
            for (var i = 0; i < samples; i++)
                w.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / sampleRate)));
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// Writes one PNG chunk: the data length big-endian, then the type and data, then a CRC
        /// over the type and data only.
        /// </summary>
        private static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteBig(len, 0, data.Length);
            s.Write(len);
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            var crc = new byte[4];
            WriteBig(crc, 0, (int)Crc32(body));
            s.Write(crc);
        }

        private static void WriteBig(byte[] b, int at, int v)
        {
            // Stores v big-endian, as PNG needs for sizes, lengths and CRCs.
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        private static uint Crc32(byte[] data)
        {
            // Bitwise CRC-32 as PNG uses it: start with all bits set, shift out each bit against
            // the reflected polynomial, and complement the result.
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}
