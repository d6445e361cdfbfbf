/*
 * Checks render targets and swap chains. A Texture2D target must be drawn into before a sprite
 * samples it as a texture resource. The output must move between panels, and the back buffer
 * capture must be BGRA. A game with its own render manager must present to a back buffer of the
 * core window's size. A target refused three buffers must settle on two. Nested subclasses stand
 * in for a custom game, a render manager and a swap chain target, which makes these paths
 * reachable from tests.
 */
using System;
using System.Linq;
using SharpDX;
using SharpDX.DXGI;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.GameEngine.Scenes;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.RenderLists;
using Torrarex.SharpDXEngine.Rendering.RenderTargets;
using Torrarex.SharpDXEngine.Rendering.Textures;
using Windows.UI.Xaml;
using Xunit;
using Color4 = Torrarex.GameEngine.Maths.Color4;
using Texture2D = SharpDX.Direct3D11.Texture2D;

namespace Torrarex.SharpDXEngine.Tests
{
    public class RenderTargetTests
    {
        [Fact]
        public void ATexture2DTargetIsDrawnFirstAndShownByASpriteAsATextureResource()
        {
            TestHost.Start();
            var factory = EngineManagers.ImplementationFactory;
            // The 16x8 target is registered under the id RenderTargetTests/rt, and the sprite on
            // the next lines loads that same id as its texture.
            var target = factory.NewRenderTarget(RenderTargetTypes.Texture2D, factory.NewTexture2DRenderTargetSettings(16, 8, "RenderTargetTests/rt"), TestHost.RenderManager.Devices);
            TestHost.Scene.AddNode(new Camera(DisplayDimensionMode.Mode3D) { RenderTarget = target });
            var seen = new SpriteNode(TestHost.Write("RenderTargetTests/a.png", TestData.Png(1, 1, (x, y) => 0xFF0000FF)), RendererImplementationType.Sprite3D) { Z = 2 };
            var screen = new SpriteNode("RenderTargetTests/rt");
            TestHost.Scene.AddNode(seen);
            TestHost.Scene.AddNode(screen);
            TestHost.FramesUntil(() => seen.IsLoaded && screen.IsLoaded);

            var records = TestHost.DrawOneFrame().ToList();
            var texture = EngineManagers.Resources.GetResource("RenderTargetTests/rt").Read<Texture2DResourcePackage>().ShaderResourceView.Resource;
            // FindIndex returns -1 when nothing matches, so the check below needs a draw into the
            // texture that comes before the first draw sampling it in the same frame.
            var into = records.FindIndex(r => r.RenderTargetView.Resource == texture);
            var shown = records.FindIndex(r => r.PixelShaderResources.FirstOrDefault()?.Resource == texture);
            Assert.True(into >= 0 && into < shown, into + " " + shown);
            Assert.Equal(16, ((Texture2D)texture).Description.Width);
            // The sprite showing the target draws into the main back buffer, not into the texture
            // it samples.
            Assert.Same(((BackBufferTarget)TestHost.RenderManager.Target).RenderTargetView, records[shown].RenderTargetView);
        }

        [Fact]
        public void OutputMovesToAnotherPanelAndTheCaptureIsBgraOfTheBackBuffer()
        {
            TestHost.Start();
            var target = (SwapChainBackBufferTarget)TestHost.RenderManager.Target;
            var other = new TestPage();
            TestHost.RenderManager.ChangeDrawingSurface(other);
            // After the change, the new panel holds the same swap chain and the old panel holds
            // none.
            Assert.Same(target.GetSwapChain(), ComObject.As<ISwapChainPanelNative>(other.Panel).SwapChain);
            Assert.Null(ComObject.As<ISwapChainPanelNative>(TestHost.Page.Panel).SwapChain);

            target.ClearColor = new Color4(1, 0, 0, 1);
            TestHost.Frames();
            var pixels = TestHost.RenderManager.GetBackBufferImageData();
            Assert.Equal(target.Width * target.Height * 4, pixels.Length);
            // The capture is four bytes per pixel. A red clear colour (1, 0, 0, 1) must end in
            // bytes 0, 0, 255, 255, which is blue, green, red, alpha.
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, pixels.Skip(pixels.Length - 4));

            // With a null surface, no panel holds the swap chain, yet frames still present to it.
            TestHost.RenderManager.ChangeDrawingSurface(null);
            Assert.Null(ComObject.As<ISwapChainPanelNative>(other.Panel).SwapChain);
            var presents = target.GetSwapChain().PresentCount;
            TestHost.Frames();
            Assert.True(target.GetSwapChain().PresentCount > presents);
        }

        [Fact]
        public void AGameOwnRenderManagerPresentsToACoreWindowBackBufferOfTheWindowSize()
        {
            // The host's game, if one exists, is disposed before a second game is built.
            // Afterwards EngineManagers.RenderManager is read as the new game's.
            TestHost.Game?.Dispose();
            using (new CoreWindowGame())
            {
                TestHost.Frames(2);
                var target = (SwapChainBackBufferTarget)EngineManagers.RenderManager.Target;
                // Exactly two presents after two frames shows that the swap chain is new with this
                // game.
                Assert.Equal(2, target.GetSwapChain().PresentCount);
                var bounds = Window.Current.CoreWindow.Bounds;
                // Window bounds are truncated to whole pixels before being multiplied into the
                // expected byte count.
                Assert.Equal((int)bounds.Width * (int)bounds.Height * 4, EngineManagers.RenderManager.GetBackBufferImageData().Length);
            }
        }

        [Fact]
        public void ASwapChainRefusedWithThreeBuffersIsCreatedWithTwo()
        {
            TestHost.Start();
            using (var target = new TwoBufferWindowTarget())
            {
                target.Initialize(TestHost.RenderManager.Devices);
                // The subclass refuses the three-buffer request, so Initialize must retry and end
                // with a count of 2.
                Assert.Equal(2, target.BufferCount);
                Assert.NotNull(target.GetSwapChain());
            }
        }

        // A window whose adapter gives at most two buffers.
        private class TwoBufferWindowTarget : CoreWindowBackBufferTarget
        {
            public TwoBufferWindowTarget() : base(global::Windows.UI.Xaml.Window.Current.CoreWindow)
            {
            }

            /// <summary>
            /// Any request for more than two buffers fails with InvalidCall, and any other request
            /// goes to the base implementation.
            /// </summary>
            protected override SwapChain1 CreateSwapChain(Factory2 factory, SharpDX.Direct3D11.Device1 device, SwapChainDescription1 desc) =>
                desc.BufferCount > 2 ? throw new SharpDXException(ResultCode.InvalidCall) : base.CreateSwapChain(factory, device, desc);
        }

        private class CoreWindowGame : Game
        {
            public CoreWindowGame()
            {
                Initialize(new SharpDXImplementationFactory(), new CoreWindowRenderManager(), GuiRenderingSystemTypes.Direct2D, new Scene(), EngineThreadLocation.MainThread, 44100);
            }
        }

        private class CoreWindowRenderManager : RenderManager
        {
            public CoreWindowRenderManager() : base(new RenderListSorterEx())
            {
            }

            /// <summary>
            /// This manager's output is fixed to the core window, so moving it to another surface
            /// is refused.
            /// </summary>
            public override void ChangeDrawingSurface(object drawingSurface) => throw new NotSupportedException();

            protected override void InitRenderTarget()
            {
                // The target is initialized on the manager's devices before it is published
                // through Target.
                var target = new CoreWindowBackBufferTarget(Window.Current.CoreWindow);
                target.Initialize(Devices);
                Target = target;
            }
        }
    }
}
