// Stand-in for SharpDX 4 (not the real library): Direct2D factory, device and device context. Nothing is
// rasterised: the context appends one D2DCommand per drawing call (and per Target/Transform change) to
// Commands, with the call's arguments; brush arguments are recorded as copies taken at the call. Clear also
// fills the target bitmap's texture memory with the colour.
using System.Collections.Generic;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct2D1
{
    /// <summary>Stand-in type: one recorded Direct2D call.</summary>
    public class D2DCommand
    {
        public string Name;
        public object[] Args;
    }

    public class Factory1 : ComObject
    {
        public Factory1(FactoryType factoryType, DebugLevel debugLevel)
        {
        }
    }

    public class Resource : ComObject
    {
        public Factory1 Factory { get; protected set; }
    }

    public class Device : Resource
    {
        public Device(Factory1 factory, SharpDX.DXGI.Device device)
        {
            Factory = factory;
        }
    }

    public class RenderTarget : Resource
    {
        private RawMatrix3x2 _transform = new RawMatrix3x2(1, 0, 0, 1, 0, 0);

        /// <summary>Stand-in member: the calls recorded, in order.</summary>
        public List<D2DCommand> Commands { get; } = new List<D2DCommand>();

        public RawMatrix3x2 Transform
        {
            get => _transform;
            set
            {
                _transform = value;
                Record("Transform", value);
            }
        }

        public AntialiasMode AntialiasMode { get; set; }

        public Size2F DotsPerInch { get; set; }

        protected Image CurrentTarget { get; set; }

        public void BeginDraw() => Record("BeginDraw");

        public void EndDraw() => Record("EndDraw");

        /// <summary>Fills the target bitmap's texture (mip 0) with the colour, premultiplied when the bitmap is;
        /// null is transparent black.</summary>
        public void Clear(RawColor4? clearColor)
        {
            Record("Clear", clearColor);
            if (CurrentTarget is Bitmap1 bitmap)
            {
                var c = clearColor ?? default;
                var alpha = bitmap.PixelFormat.AlphaMode == AlphaMode.Premultiplied ? c.A : 1f;
                bitmap.Surface.Texture.Fill(new RawColor4(c.R * alpha, c.G * alpha, c.B * alpha, c.A));
            }
        }

        public void FillRectangle(RawRectangleF rect, Brush brush) => Record("FillRectangle", rect, brush);

        public void FillGeometry(Geometry geometry, Brush brush, Brush opacityBrush = null) => Record("FillGeometry", geometry, brush, opacityBrush);

        public void DrawGeometry(Geometry geometry, Brush brush, float strokeWidth) => Record("DrawGeometry", geometry, brush, strokeWidth);

        public void FillOpacityMask(Bitmap opacityMask, Brush brush, OpacityMaskContent content, RawRectangleF? destinationRectangle, RawRectangleF? sourceRectangle)
        {
            Record("FillOpacityMask", opacityMask, brush, content, destinationRectangle, sourceRectangle);
        }

        public void DrawTextLayout(RawVector2 origin, TextLayout textLayout, Brush defaultForegroundBrush)
        {
            Record("DrawTextLayout", origin, textLayout, defaultForegroundBrush);
        }

        protected void Record(string name, params object[] args)
        {
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] is Brush brush)
                {
                    args[i] = brush.Snapshot();
                }
            }
            Commands.Add(new D2DCommand { Name = name, Args = args });
        }
    }

    public class BitmapRenderTarget : RenderTarget
    {
    }

    public class DeviceContext : RenderTarget
    {
        public DeviceContext(Device device, DeviceContextOptions options)
        {
            Factory = device.Factory;
        }

        public Image Target
        {
            get => CurrentTarget;
            set
            {
                CurrentTarget = value;
                Record("Target", value);
            }
        }

        public void DrawImage(Image image) => Record("DrawImage", image);
    }
}
