/*
 * Back-buffer target for a UWP CoreWindow. The constructor takes the display's logical DPI and the
 * window bounds as the pending size, sets an arrow cursor and activates the window. Each window
 * resize copies the new bounds into NewWidth and NewHeight and commits them through
 * UpdateForSizeChange, which raises SizeChanged only when the size really differs. The swap chain
 * is created directly for the window.
 */
using Windows.Foundation;
using Windows.UI.Core;
using SharpDX;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Device1 = SharpDX.Direct3D11.Device1;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.Win10.Core.Helpers;
using Torrarex.Win10.Core.Utils;

namespace Torrarex.SharpDXEngine.Rendering.RenderTargets
{
    public class CoreWindowBackBufferTarget : SwapChainBackBufferTarget
    {
        protected CoreWindow Window;

        /// <summary>
        /// A zero width and height in a CoreWindow swap chain description tell DXGI to size the
        /// buffers from the window itself.
        /// </summary>
        protected override int SwapChainWidth => 0;

        protected override int SwapChainHeight => 0;

        public CoreWindowBackBufferTarget(CoreWindow window) : base(DisplayHelper.DisplayInformation.LogicalDpi)
        {
            Window = window;
            Window.SizeChanged += HandleCoreWindowSizeChanged;
            // Bounds are floating-point; the cast truncates them to whole units.
            NewWidth = (int)Window.Bounds.Width;
            NewHeight = (int)Window.Bounds.Height;
            Window.PointerCursor = new CoreCursor(CoreCursorType.Arrow, 0);
            Window.Activate();

        }

        protected override SwapChain1 CreateSwapChain(Factory2 factory, Device1 device, SwapChainDescription1 swapChainDesc)
        {
            // The window is wrapped as a COM object so SharpDX can pass its native interface; the
            // wrapper is disposed once the swap chain exists.
            using (var windowBase = new ComObject(Window))
            {
                return new SwapChain1(factory, device, windowBase, ref swapChainDesc, null);
            }
        }

        private void HandleCoreWindowSizeChanged(CoreWindow sender, WindowSizeChangedEventArgs args)
        {
            NewWidth = (int)Window.Bounds.Width;
            NewHeight = (int)Window.Bounds.Height;
            UpdateForSizeChange();
        }

        protected override void DisposeInternal()
        {
            // The window event is unhooked first, so a late resize cannot reach a disposed target.
            Window.SizeChanged -= HandleCoreWindowSizeChanged;
            base.DisposeInternal();
        }

    }
}
