// Stand-in for SharpDX 4 (not the real library): Direct2D factory, device and device context. Nothing is
// rasterised: the context appends one D2DCommand per drawing call (and per Target/Transform change) to
// Commands, with the call's arguments; brush arguments are recorded as copies taken at the call. Clear also
// fills the target bitmap's texture memory with the colour.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX.DirectWrite;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct2D1
{
    /// <summary>Stand-in type: one recorded Direct2D call.</summary>
    public class D2DCommand
    {
        public string Name;
        public object[] Args;

        public override string ToString() => Name + "(" + string.Join(", ", Args) + ")";
    }

    public class Factory : ComObject
    {
    }

    public class Factory1 : Factory
    {
        public Factory1(FactoryType factoryType, DebugLevel debugLevel)
        {
        }
    }

    public class Resource : ComObject
    {
        public Factory Factory { get; protected set; }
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

        protected RenderTarget()
        {
        }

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

        public Size2F DotsPerInch { get; set; } = new Size2F(96, 96);

        protected Image CurrentTarget { get; set; }

        public void BeginDraw() => Record("BeginDraw");

        public void EndDraw() => Record("EndDraw");

        /// <summary>Fills the whole target bitmap's texture (mip 0) with the colour, premultiplied when the
        /// bitmap is, in the texture's byte order (B8G8R8A8 formats: BGRA, others: RGBA); null is transparent black.</summary>
        public void Clear(RawColor4? clearColor)
        {
            Record("Clear", clearColor);
            if (!(CurrentTarget is Bitmap1 bitmap) || bitmap.Surface == null)
            {
                return;
            }
            var c = clearColor ?? default;
            var alpha = bitmap.PixelFormat.AlphaMode == AlphaMode.Premultiplied ? c.A : 1f;
            var texture = bitmap.Surface.Texture;
            var format = texture.Description.Format;
            var bgra = format == Format.B8G8R8A8_UNorm || format == Format.B8G8R8A8_UNorm_SRgb || format == Format.B8G8R8X8_UNorm;
            var pixel = bgra
                ? new[] { ToByte(c.B * alpha), ToByte(c.G * alpha), ToByte(c.R * alpha), ToByte(c.A) }
                : new[] { ToByte(c.R * alpha), ToByte(c.G * alpha), ToByte(c.B * alpha), ToByte(c.A) };
            var size = texture.RowPitch * texture.Description.Height;
            MemoryMarshal.Cast<byte, uint>(texture.Data.AsSpan(0, size)).Fill(BitConverter.ToUInt32(pixel));
        }

        public void FillRectangle(RawRectangleF rect, Brush brush) => Record("FillRectangle", rect, brush);

        public void FillGeometry(Geometry geometry, Brush brush, Brush opacityBrush = null) => Record("FillGeometry", geometry, brush, opacityBrush);

        public void DrawGeometry(Geometry geometry, Brush brush, float strokeWidth = 1f) => Record("DrawGeometry", geometry, brush, strokeWidth);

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

        private static byte ToByte(float value) => (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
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
