using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Controls;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Text.Fonts;
using Torrarex.SharpDXEngine.Rendering.Textures;
using Windows.UI.Xaml;
using Xunit;
using D3D = SharpDX.Direct3D11;
using G = Torrarex.GameEngine.Gui.Text;
using GuiTextFormat = Torrarex.GameEngine.Gui.Text.TextFormat;
using V3 = System.Numerics.Vector3;

namespace Torrarex.SharpDXEngine.Tests
{
    public class GuiTests
    {
        private static readonly Color4 Red = new Color4(1, 0, 0, 1), Blue = new Color4(0, 0, 1, 1);

        [Fact]
        public void Direct2DGuiDrawsControlsIntoTheGuiBitmapShownByAFullScreenSpriteAndRecreatesItOnResize()
        {
            var icon = Start(GuiRenderingSystemTypes.Direct2D);
            var commands = Draw(new RectangleControl { X = 5, Y = 6, Width = 100, Height = 50, Color = Red },
                new RectangleControl { X = 5, Y = 100, Width = 10, Height = 50, Gradient = true, GradientFrom = Red, GradientTo = Blue },
                new ImageControl(icon) { X = 10, Y = 20 }, new TextControl("Hi") { X = 30, Y = 40, Underline = true, TextFormat = new GuiTextFormat { FontScale = 2 } });

            Assert.Same(Output().Texture, ((Bitmap1)Arg(commands, "Target")).Surface.Texture);
            var fills = commands.Where(c => c.Name == "FillRectangle").ToArray();
            Assert.Equal((new RawRectangleF(5, 6, 105, 56), new RawColor4(1, 0, 0, 1)), (fills[0].Args[0], ((SolidColorBrush)fills[0].Args[1]).Color));
            var gradient = (LinearGradientBrush)fills[1].Args[1];
            Assert.Equal(new[] { new RawColor4(1, 0, 0, 1), new RawColor4(0, 0, 1, 1) }, gradient.GradientStopCollection.GradientStops.Select(s => (RawColor4)s.Color));
            Assert.Equal(new[] { 100f, 150f }, new[] { gradient.StartPoint.Y, gradient.EndPoint.Y });
            var bitmap = ((Image)Arg(commands, "DrawImage")).QueryInterface<Effect>().Inputs[0].QueryInterface<Bitmap1>();
            Assert.Same(Package(icon).Texture, bitmap.Surface.Texture);
            var layout = (TextLayout)Arg(commands, "DrawTextLayout", 1);
            Assert.Equal((new RawVector2(30, 40), "Hi", 32f, new TextRange(0, 2)), ((RawVector2)Arg(commands, "DrawTextLayout"), layout.Text, layout.FontSize, Assert.Single(layout.Underlines)));
            Assert.Contains(TestHost.DrawOneFrame(), d => d.PixelShaderResources?[0] == Output().ShaderResourceView);

            var bounds = Window.Current.CoreWindow.Bounds;
            Window.Current.Resize(300, 200);
            TestHost.FramesUntil(() => Output().Texture.Description.Width == 300);
            var resized = new[] { Output().Texture.Description.Height, UiNode().X, UiNode().Y, EngineManagers.Gui.GuiRoot.Width };
            Window.Current.Resize(bounds.Width, bounds.Height);
            Assert.Equal(new[] { 200f, 150f, 100f, 300f }, resized);
        }

        [Fact]
        public void AnImageThatCannotBeOpenedIsNotDrawn()
        {
            var icon = Start(GuiRenderingSystemTypes.Direct2D);
            using (File.Open(Path.Combine(AppContext.BaseDirectory, icon), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.DoesNotContain(Draw(new ImageControl(icon)), c => c.Name == "DrawImage");
        }

        [Fact]
        public void Direct3DGuiDrawsControlsIntoItsTargetUnderAnOrthographicCameraWithStencilMasks()
        {
            var icon = Start(GuiRenderingSystemTypes.Direct3D);
            Add(new RectangleControl { Width = 100, Height = 50, Gradient = true, GradientFrom = Red, GradientTo = Blue },
                new ImageControl(icon) { X = 10, Y = 20, Width = 40, Height = 40, GeometryMask = true, RectangleMaskGeometry = new BoundingBox(10, 20, 0, 30, 40, 0) },
                new TextControl("Hi") { X = 30, Y = 40 });

            var target = Output().Texture;
            var draws = TestHost.Context3D.DrawRecords.Where(d => d.RenderTargetView.Resource == target).TakeLast(4).ToArray();
            for (var i = 0; i < 4; i++)
                Assert.Equal(ParticleTests.Read(draws[0], i, 0).Y < 0 ? V3.UnitX : V3.UnitZ, ParticleTests.Read(draws[0], i, 16));
            Assert.True(draws[1].DepthStencilState.Description.IsStencilEnabled);
            Assert.Equal(D3D.ColorWriteMaskFlags.None, draws[1].BlendState.Description.RenderTarget[0].RenderTargetWriteMask);
            Assert.NotEqual(D3D.Comparison.Always, draws[2].DepthStencilState.Description.FrontFace.Comparison);
            Assert.Same(Package(icon).ShaderResourceView, draws[2].PixelShaderResources[0]);
            var m = MemoryMarshal.Cast<byte, float>(draws[2].VertexConstantData[0]);
            Assert.Equal((2f / target.Description.Width, -2f / target.Description.Height, -1f, 1f), (m[0], m[5], m[3], m[7]));
            var text = TestHost.RenderManager.Devices.Context2D.Commands;
            Assert.Same(((Bitmap1)text.Last(c => c.Name == "Target" && c.Args[0] != null).Args[0]).Surface.Texture, draws[3].PixelShaderResources[0].Resource);
        }

        [Fact]
        public void OutlinedTextKeepsItsUnderline()
        {
            Start(GuiRenderingSystemTypes.Direct2D);
            var commands = Draw(new TextControl("Ab") { X = 7, Underline = true, Outline = true, OutlineWeight = 2, OutlineColor = Blue, TextFormat = new GuiTextFormat { FontSize = 20 } });
            var strokes = commands.Where(c => c.Name == "DrawGeometry" && (float)c.Args[2] == 2 && ((SolidColorBrush)c.Args[1]).Color.B == 1);
            Assert.Equal(new[] { 7f, 27f }, strokes.Select(c => c.Args[0]).OfType<RectangleGeometry>().Select(g => g.Rectangle).SelectMany(r => new[] { r.Left, r.Right }));
        }

        [Fact]
        public void TextFormatColourAndANewTextReachTheLayout()
        {
            Start(GuiRenderingSystemTypes.Direct2D);
            var format = new GuiTextFormat { FontWeight = G.FontWeight.Bold, FontStyle = G.FontStyle.Italic, TextAlignment = G.TextAlignment.Center,
                ParagraphAlignment = G.ParagraphAlignment.Far, WordWrapping = G.WordWrapping.NoWrap, ReadingDirection = G.ReadingDirection.RightToLeft };
            var text = new TextControl("Score 1") { Color = Red, TextFormat = format };
            var commands = Draw(text);
            var layout = (TextLayout)Arg(commands, "DrawTextLayout", 1);
            Assert.Equal((700, 2, 2, 1, 1, 1), ((int)layout.FontWeight, (int)layout.FontStyle, (int)layout.TextAlignment, (int)layout.ParagraphAlignment, (int)layout.WordWrapping, (int)layout.ReadingDirection));
            Assert.Equal(new RawColor4(1, 0, 0, 1), ((SolidColorBrush)Arg(commands, "DrawTextLayout", 2)).Color);

            text.Text = "Score 2";
            TestHost.Frames(4);
            var all = TestHost.RenderManager.Devices.Context2D.Commands;
            Assert.Equal("Score 2", ((TextLayout)all.Last(c => c.Name == "DrawTextLayout").Args[1]).Text);
        }

        [Fact]
        public void TextInACustomFontIsLaidOutWithTheFamilyFromTheTtfResourceAndReportsItsSize()
        {
            var path = TestHost.Write("GuiTests/font.ttf", Font("Torrarex Test"));
            Start(GuiRenderingSystemTypes.Direct2D);
            var text = new TextControl("Hi") { TextFormat = new GuiTextFormat { FontSize = 20, FontFamily = "Torrarex Test", CustomFontResourcePath = path } };
            var layout = (TextLayout)Arg(Draw(text), "DrawTextLayout", 1);
            Assert.Same(TestHost.Load(path).Read<FontResourcePackage>().FontCollection, layout.FontCollection);
            Assert.Equal((20f, 24f), (text.Width, text.Height));
        }

        // A minimal TrueType file: the tables stbtt_InitFont needs, one empty glyph, and name ID 1 = family.
        private static byte[] Font(string family)
        {
            var name = Encoding.BigEndianUnicode.GetBytes(family);
            var tables = new (string Tag, byte[] Data)[]
            {
                ("cmap", Be(0, 1, 3, 1, 0, 12, 4, 24, 0, 2, 2, 0, 0, 0xFFFF, 0, 0xFFFF, 1, 0)), ("head", new byte[54]),
                ("hhea", Be(new int[17].Append(1).ToArray())), ("hmtx", Be(500, 0)), ("maxp", Be(0, 0x5000, 1)), ("loca", Be(0, 0)),
                ("glyf", new byte[0]), ("name", Be(0, 1, 18, 3, 1, 0x409, 1, name.Length, 0).Concat(name).ToArray()),
            };
            var font = new List<byte>(Be(1, 0, tables.Length, 0, 0, 0));
            var offset = 12 + 16 * tables.Length;
            foreach (var (tag, data) in tables)
            {
                font.AddRange(Encoding.ASCII.GetBytes(tag).Concat(Be(0, 0, offset >> 16, offset, 0, data.Length)));
                offset += data.Length;
            }
            return font.Concat(tables.SelectMany(t => t.Data)).ToArray();
        }

        private static byte[] Be(params int[] words) => words.SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).ToArray();

        private static string Start(GuiRenderingSystemTypes gui)
        {
            TestHost.Start(gui);
            return TestHost.Write("GuiTests/icon.png", TestData.Png(4, 2, (x, y) => 0xFF0000FF));
        }

        private static void Add(params IControl[] controls)
        {
            TestHost.Scene.Controls.AddRange(controls);
            TestHost.FramesUntil(() => controls.All(c => c.GetRenderRequests().Count > 0));
            TestHost.Frames(4);
        }

        // The Direct2D commands of the GUI's last draw, once the controls' resources are loaded.
        private static List<D2DCommand> Draw(params IControl[] controls)
        {
            Add(controls);
            var all = TestHost.RenderManager.Devices.Context2D.Commands;
            return all.Skip(all.FindLastIndex(c => c.Name == "Target")).ToList();
        }

        private static object Arg(List<D2DCommand> commands, string name, int index = 0) => commands.Single(c => c.Name == name).Args[index];

        private static Texture2DResourcePackage Package(string path) => TestHost.Load(path).Read<Texture2DResourcePackage>();

        private static SpriteNode UiNode() => TestHost.Scene.Nodes.OfType<SpriteNode>().Single(n => n.Layer == int.MaxValue - 1);

        private static Texture2DResourcePackage Output() => ((ITexturedMaterialImplementation)UiNode().Material).TexturePkg;
    }
}
