/*
 * Base class for render targets that draw into a window's back buffer. It holds a render-target
 * view, a depth-stencil view, a viewport and the current DPI. Initialization stores the device
 * manager, commits the pending size through UpdateForSizeChange, and then builds a viewport from
 * Width and Height; this replaces any viewport the size handler set during that call. Later
 * SizeChanged events rescale the viewport by Dpi/96. Set binds the views and viewport, and Clear
 * wipes colour and, when a depth view exists, depth and stencil. Subclasses supply the views
 * through protected setters and react to Enabled changes through OnEnabled and OnDisabled.
 */
using System;
using SharpDX.Direct3D11;
using Device = SharpDX.Direct3D11.Device;
using Viewport = SharpDX.Viewport;
using Color4 = Torrarex.GameEngine.Maths.Color4;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.GameEngine.Utils;
using Torrarex.Win10.Core.Helpers;
using Torrarex.Win10.Core.Utils;
using Torrarex.SharpDXEngine.Rendering.Core;

namespace Torrarex.SharpDXEngine.Rendering.RenderTargets
{
    public abstract class BackBufferTarget : RenderTarget, IBackBufferRenderTarget
    {
        protected float _Dpi;
        private RenderTargetView _renderTargetView;
        private DepthStencilView _depthStencilView;

        protected Viewport Viewport;
        public event EventHandler<EventArgs> DpiChanged;

        public float Dpi
        {
            get => _Dpi;
            protected set
            {
                // Assigning the same DPI does nothing, so there is no redundant display update and
                // no DpiChanged event.
                if (_Dpi == value)
                    return;
                _Dpi = value;
                // The display state is updated before DpiChanged is raised, so listeners run after
                // the new DPI has already been applied.
                UpdateDisplayState();
                DpiChanged.SafeInvoke(this);
            }
        }

        /// <summary>
        /// Dirty always reads true, and the setter ignores its value and stores true.
        /// </summary>
        public override bool Dirty { get => true; set => _Dirty = true; }

        public RenderDeviceManager DeviceManager { get; private set; }

        public RenderTargetView RenderTargetView
        {
            get => _renderTargetView;
            protected set => _renderTargetView = value;
        }

        public DepthStencilView DepthStencilView
        {
            get => _depthStencilView;
            protected set => _depthStencilView = value;
        }

        public DisplayViewState ViewState { get; protected set; }

        public override bool Enabled
        {
            get => _Enabled;
            set
            {
                // The hooks fire only on a real transition, so setting the same value twice calls
                // neither of them.
                if (_Enabled == value)
                    return;
                _Enabled = value;
                if (_Enabled) OnEnabled();
                else OnDisabled();
            }
        }

        protected BackBufferTarget(float dpi)
        {
            _Enabled = true;
            _Dpi = dpi;
            ViewState = DisplayViewState.LogicalView;
            ClearColor = new Color4(0, 0, 0, 1);
            // This keeps the viewport in step with size changes; the handler is removed again in
            // DisposeInternal.
            SizeChanged += OnSizeChanged;
        }

        protected override void InitializeInternal(RenderDeviceManager deviceManager)
        {
            DeviceManager = deviceManager;
            UpdateForSizeChange();
            Viewport = new Viewport(0, 0, Width, Height, 0, 1);
        }

        public override void Set(RenderDeviceManager deviceManager, bool enableRenderView, bool enableDepthStencilView)
        {
            // A disabled slot is bound as null, so Set(dm, true, false) binds the colour target
            // with no depth buffer.
            deviceManager.Context3D.OutputMerger.SetTargets(enableDepthStencilView ? _depthStencilView : null, enableRenderView ? _renderTargetView : null);
            deviceManager.Context3D.Rasterizer.SetViewport(Viewport);
        }

        public override void Clear(RenderDeviceManager deviceManager)
        {
            Clear(deviceManager, true, true, true);
        }

        public override void Reset(IRenderDeviceManager devices)
        {
            // Only the device manager is swapped here; the cast throws if the argument is not a
            // RenderDeviceManager.
            DeviceManager = (RenderDeviceManager)devices;
        }

        public override void Clear(RenderDeviceManager deviceManager, bool clearRender, bool clearDepth, bool clearStencil)
        {
            if (clearRender)
                deviceManager.Context3D.ClearRenderTargetView(_renderTargetView, new SharpDX.Color4(ClearColor.ToAbgr()));
            // Targets without a depth-stencil view skip this step even when depth or stencil
            // clearing is requested.
            if ((clearDepth || clearStencil) && _depthStencilView != null)
            {
                DepthStencilClearFlags flags = 0;
                if (clearDepth) flags |= DepthStencilClearFlags.Depth;
                if (clearStencil) flags |= DepthStencilClearFlags.Stencil;
                // Depth is cleared to 1.0, the far plane, and stencil is cleared to 0.
                deviceManager.Context3D.ClearDepthStencilView(_depthStencilView, flags, 1, 0);
            }
        }

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnDisabled()
        {
        }

        protected override void DisposeInternal()
        {
            SizeChanged -= OnSizeChanged;
            _renderTargetView?.Dispose();
            _depthStencilView?.Dispose();
            _renderTargetView = null;
            _depthStencilView = null;
            base.DisposeInternal();
        }

        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            UpdateViewport();
        }

        protected virtual void UpdateViewport()
        {
            // Width and Height are in 96-DPI units, so 800 wide at 144 DPI gives round(800*144/96)
            // = 1200 pixels.
            Viewport.Width = (int)Math.Round(Width * Dpi / 96);
            Viewport.Height = (int)Math.Round(Height * Dpi / 96);
        }

    }
}
