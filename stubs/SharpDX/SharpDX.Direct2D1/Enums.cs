// Stand-in for SharpDX 4 (not the real library): Direct2D enums and property structs (Direct2D's values).
using System;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct2D1
{
    public enum AlphaMode
    {
        Premultiplied = 1,
    }

    public enum AntialiasMode
    {
        PerPrimitive = 0,
        Aliased = 1,
    }

    /// <summary>
    /// Has no members in this stub, unlike SharpDX, which defines NearestNeighbor and Linear.
    /// </summary>
    public enum BitmapInterpolationMode
    {
    }

    [Flags]
    public enum BitmapOptions
    {
        None = 0,
        Target = 1,
        CannotDraw = 2,
    }

    public enum DebugLevel
    {
        None = 0,
    }

    [Flags]
    public enum DeviceContextOptions
    {
        None = 0,
    }

    public enum ExtendMode
    {
        Clamp = 0,
        Wrap = 1,
    }

    public enum FactoryType
    {
        SingleThreaded = 0,
    }

    public enum FigureBegin
    {
        Filled = 0,
    }

    public enum FigureEnd
    {
        Closed = 1,
    }

    public enum Gamma
    {
        Linear = 1,
    }

    public enum InterpolationMode
    {
        Linear = 1,
    }

    public enum MeasuringMode
    {
        Natural = 0,
    }

    public enum OpacityMaskContent
    {
        Graphics = 0,
    }

    public struct PixelFormat
    {
        public Format Format;
        public AlphaMode AlphaMode;

        public PixelFormat(Format format, AlphaMode alphaMode)
        {
            Format = format;
            AlphaMode = alphaMode;
        }
    }

    public class BitmapProperties1
    {
        public PixelFormat PixelFormat;
        public float DpiX;
        public float DpiY;
        public BitmapOptions BitmapOptions;
    }

    public struct BitmapBrushProperties1
    {
        public ExtendMode ExtendModeX;
        public ExtendMode ExtendModeY;
        public InterpolationMode InterpolationMode;
    }

    /// <summary>
    /// Has no fields in this stub, unlike SharpDX, where it carries Opacity and Transform.
    /// </summary>
    public struct BrushProperties
    {
    }

    public struct GradientStop
    {
        public float Position;
        public RawColor4 Color;
    }

    public struct LinearGradientBrushProperties
    {
        public RawVector2 StartPoint;
        public RawVector2 EndPoint;
    }

    public struct Ellipse
    {
    }

    public struct RoundedRectangle
    {
    }
}
