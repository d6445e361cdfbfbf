/*
 * Starts a game on the test page and checks four things: a swap chain is attached to the panel,
 * frames are presented, the back buffer is cleared, and the feature level is 11.1. It also checks
 * that a second Initialize throws.
 */
using System;
using System.Linq;
using SharpDX;
using SharpDX.DXGI;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartAttachesSwapChainClearsAndPresentsEachFrame()
        {
            var game = TestHost.Start();
            var swapChain = ComObject.As<ISwapChainPanelNative>(TestHost.Page.Panel).SwapChain;
            Assert.NotNull(swapChain);

            TestHost.Frames(3);

            Assert.True(swapChain.PresentCount >= 3);
            var pixels = TestHost.RenderManager.GetBackBufferImageData();
            // Four bytes per pixel across the whole target.
            Assert.Equal(TestHost.RenderManager.Target.Width * TestHost.RenderManager.Target.Height * 4, pixels.Length);
            // After clearing, the first pixel is opaque black.
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, pixels.Take(4).ToArray());
            Assert.Equal(SharpDX.Direct3D.FeatureLevel.Level_11_1, TestHost.RenderManager.GetFeatureLevel());
            var error = Assert.Throws<Exception>(() => game.Initialize(new TestPage(), GuiRenderingSystemTypes.Direct2D));
            Assert.Equal("Game is already initialized!", error.Message);
        }
    }
}
