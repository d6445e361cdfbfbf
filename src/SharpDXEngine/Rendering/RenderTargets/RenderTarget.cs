/*
 * Common base for render targets. It tracks size, clear colour, enabled and dirty flags, and
 * render priority. Initialize runs InitializeInternal at most once. Size changes use two steps: a
 * subclass writes NewWidth and NewHeight, then calls UpdateForSizeChange, which commits them to
 * Width and Height, refreshes display state and raises SizeChanged only if either dimension
 * changed.
 */
using System;
using Windows.Foundation;
using Windows.Storage;
using Color4 = Torrarex.GameEngine.Maths.Color4;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.Win10.Core.Utils;

namespace Torrarex.SharpDXEngine.Rendering.RenderTargets
{
    public abstract class RenderTarget : FinalizerDisposableComponent, IRenderTarget
    {
        protected int NewWidth;
        protected int NewHeight;
        protected bool _SizeOrDpiChanged = false;

        protected bool _Enabled = true;
        protected bool _Dirty = true;
        protected string _ResourcePath = String.Empty;

        public event EventHandler<EventArgs> SizeChanged;

        public virtual int Width { get; protected set; }

        public virtual int Height { get; protected set; }

        public Color4 ClearColor { get; set; }

        public virtual bool Enabled { get => _Enabled; set => _Enabled = value; }

        public bool Initialized { get; private set; }

        public virtual bool Dirty
        {
            get => _Dirty;
            set
            {
                if (_Dirty == value)
                    return;
                _Dirty = value;
            }
        }

        public virtual string ResourcePath { get; private set; }

        public uint RenderPriority { get; set; }

        public void Initialize(RenderDeviceManager deviceManager)
        {
            // Initialized is set only after InitializeInternal returns, so if it throws the flag
            // stays false and a later call tries again.
            if (Initialized) return;
            InitializeInternal(deviceManager);
            Initialized = true;
        }

        protected abstract void InitializeInternal(RenderDeviceManager deviceManager);

        public virtual void Set(RenderDeviceManager deviceManager)
        {
            // By default both the colour view and the depth-stencil view are bound.
            Set(deviceManager, true, true);
        }

        public abstract void Set(RenderDeviceManager deviceManager, bool enableRenderView, bool enableDepthStencilView);

        public abstract void Clear(RenderDeviceManager deviceManager);

        public abstract void Present();

        public virtual void Reset(GameEngine.Rendering.IRenderDeviceManager devices)
        {
        }

        public abstract void Clear(RenderDeviceManager deviceManager, bool clearRender, bool clearDepth, bool clearStencil);

        protected void UpdateForSizeChange()
        {
            // The comparison happens before the overwrite. Going from 1024x768 to 1024x768 raises
            // no event, but UpdateDisplayState still runs.
            var sizeChanged = NewWidth != Width || NewHeight != Height;
            Width = NewWidth;
            Height = NewHeight;

            UpdateDisplayState();
            if (sizeChanged)
                RaiseSizeChanged();
        }

        protected virtual void UpdateDisplayState()
        {
        }

        /// <summary>
        /// This overload matches the EventHandler signature, so it can be subscribed to another
        /// object's event and forward it as this target's SizeChanged.
        /// </summary>
        protected void RaiseSizeChanged(object sender, EventArgs args)
        {
            RaiseSizeChanged();
        }

        protected void RaiseSizeChanged()
        {
            SizeChanged.SafeInvoke(this);
        }

    }
}
