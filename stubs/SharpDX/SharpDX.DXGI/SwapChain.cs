// Stand-in for SharpDX 4 (not the real library): the DXGI swap chain. Its back buffer is a Direct3D11 Texture2D
// of the asked size (buffer 0, as in the flip model under D3D11); ResizeBuffers gives it new memory, Present counts
// and throws SharpDXException (DeviceRemoved, or DeviceReset) once the device was marked removed.
using SharpDX.Mathematics.Interop;

namespace SharpDX.DXGI
{
    public struct SwapChainDescription1
    {
        public int Width;
        public int Height;
        public Format Format;
        public RawBool Stereo;
        public SampleDescription SampleDescription;
        public Usage Usage;
        public int BufferCount;
        public Scaling Scaling;
        public SwapEffect SwapEffect;
    }

    public class SwapChain : DXGIObject
    {
        private Direct3D11.Device _device;
        private Direct3D11.Texture2D _backBuffer;
        private object _window;

        internal void Create(ComObject device, object coreWindow, SwapChainDescription1 description)
        {
            _device = device.QueryInterface<Direct3D11.Device>();
            _window = coreWindow;
            ResolveSize(ref description.Width, ref description.Height);
            _backBuffer = new Direct3D11.Texture2D(_device, new Direct3D11.Texture2DDescription
            {
                Width = description.Width,
                Height = description.Height,
                Format = description.Format,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription = description.SampleDescription,
                Usage = Direct3D11.ResourceUsage.Default,
                BindFlags = Direct3D11.BindFlags.RenderTarget | Direct3D11.BindFlags.ShaderResource
            });
        }

        /// <summary>Stand-in member: how many times Present succeeded.</summary>
        public int PresentCount { get; private set; }

        public Result Present(int syncInterval, PresentFlags flags)
        {
            var reason = _device.DeviceRemovedReason;
            // As DXGI: DeviceReset for a reset, DeviceRemoved for any other removal (the cause stays in DeviceRemovedReason).
            if (reason.Failure) throw new SharpDXException(ResultCode.DeviceReset == reason ? ResultCode.DeviceReset : ResultCode.DeviceRemoved);
            PresentCount++;
            return Result.Ok;
        }

        public void ResizeBuffers(int bufferCount, int width, int height, Format newFormat, SwapChainFlags swapChainFlags)
        {
            ResolveSize(ref width, ref height);
            _backBuffer.Resize(width, height, newFormat);
        }

        public T GetBackBuffer<T>(int index) where T : ComObject
        {
            return _backBuffer.QueryInterface<T>();
        }

        /// <summary>Zero width or height means the window's size (CoreWindow swap chains); without a window it is an invalid call.</summary>
        private void ResolveSize(ref int width, ref int height)
        {
            if (width > 0 && height > 0) return;
            if (!(_window is Windows.UI.Core.CoreWindow window)) throw new SharpDXException(ResultCode.InvalidCall);
            if (width <= 0) width = (int)window.Bounds.Width;
            if (height <= 0) height = (int)window.Bounds.Height;
        }
    }

    public class SwapChain1 : SwapChain
    {
        /// <summary>A swap chain for a CoreWindow (wrapped as new ComObject(coreWindow)).</summary>
        public SwapChain1(Factory2 factory, ComObject device, ComObject coreWindow, ref SwapChainDescription1 description, Output restrictToOutput)
        {
            Create(device, coreWindow.Wrapped, description);
        }

        /// <summary>A swap chain for composition (a SwapChainPanel).</summary>
        public SwapChain1(Factory2 factory, ComObject device, ref SwapChainDescription1 description, Output restrictToOutput)
        {
            Create(device, null, description);
        }
    }
}
