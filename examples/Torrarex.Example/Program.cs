// The host's part of a UWP game, on the stand-ins: a page holding a SwapChainPanel starts the engine,
// adds a few nodes, GUI controls and a sound, raises frames, suspends and resumes, and prints what the
// stand-in device recorded.
using System;
using System.Linq;
using System.Threading;
using SharpDX.Direct3D11;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Controls;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Sounds;
using Torrarex.SharpDXEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.Win10.Core.GameRender;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace Torrarex.Example
{
    /// <summary>
    /// Implements IGameRenderer by exposing its SwapChainPanel as the render panel that the game is
    /// initialised with.
    /// </summary>
    internal class GamePage : IGameRenderer
    {
        public SwapChainPanel Panel { get; } = new SwapChainPanel();

        public object RenderPanel => Panel;
    }

    internal static class Program
    {
        /// <summary>
        /// Raises the XAML rendering event count times and sleeps 20 ms after each one, so
        /// Frames(5) takes at least 100 ms.
        /// </summary>
        private static void Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                CompositionTarget.RaiseRendering();
                Thread.Sleep(20);
            }
        }

        private static int Main()
        {
            // The window is sized first, so it already measures 320x240 when the game is
            // initialised below.
            Window.Current.Resize(320, 240);
            var page = new GamePage();
            var game = new SwapChainPanelGame();
            // Takes the page as the renderer and selects the Direct2D GUI rendering system; the
            // scene and engine managers used below are read only after this call.
            game.Initialize(page, GuiRenderingSystemTypes.Direct2D);
            var factory = EngineManagers.ImplementationFactory;
            var scene = game.Scene;

            // A 3D camera looking at a textured, lighted triangle model.
            scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { Position = new Vector3(0, 0, -5) });
            // The model stays null until the CreateResource callback assigns it, and SetModel
            // below receives whatever the variable holds at that point.
            ResourceHandle model = null;
            EngineManagers.Resources.CreateResource("Assets/triangle.obj", FileSource.Assets, (id, handle) => model = handle);
            var modelNode = new SceneNode();
            // The implementation factory creates the renderer for the model type, and the next
            // line casts it to ModelRenderer to hand it the loaded model.
            modelNode.Renderer = factory.NewRenderer(RendererImplementationType.Model, modelNode);
            ((ModelRenderer)modelNode.Renderer).SetModel(model);
            // The material is cast the same way, to ITexturedMaterial, so its texture can be set
            // by path.
            modelNode.Material = factory.NewMaterial(MaterialImplementationType.LightedTextured);
            ((ITexturedMaterial)modelNode.Material).SetTexture("Assets/checker.png");
            scene.AddNode(modelNode);
            // A 0.2 grey ambient light plus a directional light along negative Y.
            scene.AddLight(new AmbientLight { Color = new Color3(0.2f, 0.2f, 0.2f) });
            scene.AddLight(new DirectionalLight { Direction = new Vector3(0, -1, 0) });

            // A batched 2D sprite and two GUI controls.
            scene.AddNode(new SpriteNode("Assets/checker.png") { X = 100, Y = 50 });
            // GUI controls go into scene.Controls rather than being added as nodes; this one is a
            // 100x20 rectangle at (10,10).
            scene.Controls.Add(new RectangleControl { X = 10, Y = 10, Width = 100, Height = 20, Color = new Color4(0, 0, 1, 1) });
            scene.Controls.Add(new TextControl("Torrarex") { X = 10, Y = 40 });

            // A sound registered from a .wav resource.
            EngineManagers.Sounds.RegisterSoundInDefaultGroup("beep", "Assets/beep.wav", SoundPlayerType.XAudio2);

            // Five frames are raised before the sound is fetched and played and five after it, so
            // the recorded draws span both.
            Frames(5);
            var sound = EngineManagers.Sounds.GetSound("beep");
            sound.Play();
            // The state is printed right after Play, showing what the sound reports at once.
            Console.WriteLine("sound 'beep': " + sound.State);
            Frames(5);

            // Casts to the SharpDX RenderManager to reach its device contexts; DrawRecords on the
            // 3D context holds the recorded draw calls.
            var context = ((RenderManager)EngineManagers.RenderManager).Devices.Context3D;
            Console.WriteLine("feature level: " + ((RenderManager)EngineManagers.RenderManager).GetFeatureLevel());
            Console.WriteLine("draw calls: " + context.DrawRecords.Count);
            // The key joins kind, vertex count and index count, so identical draws collapse into
            // one printed line with a count, such as one line ending in x5.
            foreach (var group in context.DrawRecords.GroupBy(r => r.Kind + " vertices=" + r.VertexCount + " indices=" + r.IndexCount))
                Console.WriteLine("  " + group.Key + " x" + group.Count());
            var context2D = ((RenderManager)EngineManagers.RenderManager).Devices.Context2D;
            // Direct2D commands are grouped by name and printed as name plus count, joined with
            // commas.
            Console.WriteLine("Direct2D commands: " + string.Join(", ", context2D.Commands.GroupBy(c => c.Name).Select(g => g.Key + " x" + g.Count())));

            // Prints Suspend's return value together with IsPaused; after Resume, two frames are
            // raised before IsPaused is read again.
            Console.WriteLine("suspend completed: " + Application.Current.Suspend() + ", paused: " + game.IsPaused);
            Application.Current.Resume();
            Frames(2);
            Console.WriteLine("resumed, paused: " + game.IsPaused);

            // The pixel data is read before Dispose, and its first four bytes are printed as the
            // BGRA of the first pixel.
            var pixels = EngineManagers.RenderManager.GetBackBufferImageData();
            Console.WriteLine($"back buffer: {pixels.Length} bytes, first pixel BGRA {pixels[0]} {pixels[1]} {pixels[2]} {pixels[3]}");
            game.Dispose();
            return 0;
        }
    }
}
