/*
 * Back-buffer target that owns a DXGI swap chain and rebuilds its size-dependent resources
 * whenever SizeChanged or DpiChanged fires. The rebuild unbinds and releases the old views, then
 * resizes the existing swap chain or creates one through the subclass's CreateSwapChain. It then
 * makes a render-target view on buffer 0 plus a matching 24-bit depth, 8-bit stencil texture and
 * view. Width and Height are overwritten with the back buffer's actual pixel size. Present shows
 * frames with vsync and reinitializes the device manager on device loss, and Reset rebuilds
 * everything against a new device manager.
 */
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Device1 = SharpDX.Direct3D11.Device1;
using Resource = SharpDX.Direct3D11.Resource;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Direct3D11 = SharpDX.Direct3D11;
using DXGI = SharpDX.DXGI;

namespace Torrarex.SharpDXEngine.Rendering.RenderTargets
{
    public abstract class SwapChainBackBufferTarget : BackBufferTarget
    {
        protected SwapChain1 SwapChain;
        protected abstract SwapChain1 CreateSwapChain(Factory2 factory, Device1 device, SwapChainDescription1 swapChainDesc);

        /// <summary>
        /// For example, Width 800 at 144 DPI gives (int)(800*144/96.0) = 1200; the cast truncates,
        /// while UpdateViewport rounds.
        /// </summary>
        protected virtual int SwapChainWidth => (int)(Width * Dpi / 96.0);

        protected virtual int SwapChainHeight => (int)(Height * Dpi / 96.0);

        public int BufferCount {get; protected set;}

        protected SwapChainBackBufferTarget(float dpi) : base(dpi)
        {
            SizeChanged += CreateSizeDependentResources;
            DpiChanged += CreateSizeDependentResources;
            // Creation starts with three buffers and falls back to two if that fails.
            BufferCount = 3;
        }

        public override void Present()
        {
            // A disabled target shows nothing and raises no device errors.
            if (!Enabled)
            {
                return;
            }
            try
            {
                // A sync interval of 1 waits for one vertical blank, so presentation is locked to
                // the display refresh.
                SwapChain.Present(1, PresentFlags.None);
            }
            catch (SharpDX.SharpDXException ex)
            {
                // A removed or reset device is recovered by reinitializing the device manager; any
                // other DXGI error is rethrown.
                if (ex.ResultCode == DXGI.ResultCode.DeviceRemoved || ex.ResultCode == DXGI.ResultCode.DeviceReset)
                {
                    DeviceManager.Initialize();
                }
                else
                {
                    throw;
                }
            }
        }

        private void CreateSizeDependentResources(object sender, EventArgs eventArgs)
        {
            // Reset the default render target
            DeviceManager.Context3D.OutputMerger.SetTargets((DepthStencilView)null, (RenderTargetView)null);

            // DXGI requires every reference to the back buffers to be released before
            // ResizeBuffers. Unbinding, flushing and clearing the Direct2D target drop the
            // context's references.
            DeviceManager.Context3D.Flush();
            DeviceManager.Context2D.Target = null;

            if (RenderTargetView != null)
                RenderTargetView.Dispose();

            if (DepthStencilView != null)
                DepthStencilView.Dispose();

            // The existing chain is resized in place, keeping whatever BufferCount creation
            // settled on.
            if (SwapChain != null)
            {
                // Otherwise, resize the existing swap chain.
                SwapChain.ResizeBuffers(BufferCount, SwapChainWidth, SwapChainHeight, Format.B8G8R8A8_UNorm, SwapChainFlags.None);
            }
            else
            {
                // Otherwise, create a new one using the same adapter as the existing Direct3D device.
                SwapChainDescription1 desc;
                CreateSwapChainDescription(out desc);
                using (var dxgiDevice = DeviceManager.Device3D.QueryInterface<DXGI.Device2>())
                using (var adapter = dxgiDevice.Adapter)
                using (var factory2 = adapter.GetParent<Factory2>())
                {
                    try
                    {
                        // The description comes from CreateSwapChainDescription, and the subclass
                        // decides what the swap chain is bound to.
                        SwapChain = ToDispose(CreateSwapChain(factory2, DeviceManager.Device3D, desc));
                    }
                    catch
                    {
                        // Any failure on the first attempt retries with two buffers; BufferCount
                        // stays 2 for every later ResizeBuffers call.
                        BufferCount = 2;
                        desc.BufferCount = BufferCount;
                        SwapChain = ToDispose(CreateSwapChain(factory2, DeviceManager.Device3D, desc));
                    }

                    // This lets the device queue up to three frames ahead of the display.
                    dxgiDevice.MaximumFrameLatency = 3;
                }
            }

            // Buffer 0 is the back buffer that the next frame is drawn into.
            using (var backBuffer = Resource.FromSwapChain<Direct3D11.Texture2D>(SwapChain, 0))
            {
                RenderTargetView = ToDispose(new RenderTargetView(DeviceManager.Device3D, backBuffer));
                var desc = backBuffer.Description;
                // Width and Height take the buffer's real pixel size, so the depth texture below
                // matches it exactly.
                Width = desc.Width;
                Height = desc.Height;
                // Create a depth stencil view for use with 3D rendering if needed.
            }

            // The texture wrapper is disposed after the view is made; the Direct3D view keeps its
            // own reference to the resource.
            using (var depthStencil = new Direct3D11.Texture2D(DeviceManager.Device3D,
                new Direct3D11.Texture2DDescription
                {
                    Format = Format.D24_UNorm_S8_UInt,
                    ArraySize = 1,
                    MipLevels = 1,
                    Width = Width,
                    Height = Height,
                    SampleDescription = new DXGI.SampleDescription(1, 0),
                    BindFlags = BindFlags.DepthStencil
                }))
                DepthStencilView = ToDispose(
                    new DepthStencilView(DeviceManager.Device3D, depthStencil,
                    new DepthStencilViewDescription()
                    {
                        Dimension = DepthStencilViewDimension.Texture2D
                    }));
        }

        protected virtual void CreateSwapChainDescription(out SwapChainDescription1 desc)
        {
            desc = new SwapChainDescription1()
            {
                Width = SwapChainWidth,
                Height = SwapChainHeight,
                Format = Format.B8G8R8A8_UNorm,
                Stereo = false,
                SampleDescription = new SampleDescription(1, 0),
                Usage = Usage.RenderTargetOutput,
                BufferCount = BufferCount,
                Scaling = Scaling.Stretch,
                SwapEffect = SwapEffect.FlipSequential
            };

        }

        protected override void UpdateDisplayState()
        {
            // The DPI, size and view state are pushed to the engine's display manager before any
            // base handling.
            EngineManagers.Display.SetState(Dpi, Width, Height, ViewState);
            base.UpdateDisplayState();
        }

        public override void Reset(GameEngine.Rendering.IRenderDeviceManager devices)
        {
            base.Reset(devices);
            // The current swap chain is discarded, and all size-dependent resources are rebuilt
            // with the new device manager.
            SafeDispose(ref SwapChain);
            CreateSizeDependentResources(this, EventArgs.Empty);
        }

        public SwapChain1 GetSwapChain()
        {
            return SwapChain;
        }

        protected override void DisposeInternal()
        {
            // The swap chain is released and both rebuild handlers are unhooked before the base
            // disposes the views.
            SafeDispose(ref SwapChain);
            SizeChanged-=CreateSizeDependentResources;
            DpiChanged-=CreateSizeDependentResources;
            base.DisposeInternal();
        }
    }
}
