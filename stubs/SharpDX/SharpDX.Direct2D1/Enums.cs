// Stand-in for SharpDX 4 (not the real library): Direct2D enums and property structs (Direct2D's values).
using System;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct2D1
{
    public enum AlphaMode
    {
        Unknown = 0,
        Premultiplied = 1,
        Straight = 2,
        Ignore = 3,
    }

    public enum AntialiasMode
    {
        PerPrimitive = 0,
        Aliased = 1,
    }

    public enum BitmapInterpolationMode
    {
        NearestNeighbor = 0,
        Linear = 1,
    }

    [Flags]
    public enum BitmapOptions
    {
        None = 0,
        Target = 1,
        CannotDraw = 2,
        CpuRead = 4,
    }

    public enum DebugLevel
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Information = 3,
    }

    [Flags]
    public enum DeviceContextOptions
    {
        None = 0,
        EnableMultithreadedOptimizations = 1,
    }

    public enum ExtendMode
    {
        Clamp = 0,
        Wrap = 1,
        Mirror = 2,
    }

    public enum FactoryType
    {
        SingleThreaded = 0,
        MultiThreaded = 1,
    }

    public enum FigureBegin
    {
        Filled = 0,
        Hollow = 1,
    }

    public enum FigureEnd
    {
        Open = 0,
        Closed = 1,
    }

    public enum Gamma
    {
        StandardRgb = 0,
        Linear = 1,
    }

    public enum InterpolationMode
    {
        NearestNeighbor = 0,
        Linear = 1,
        Cubic = 2,
        MultiSampleLinear = 3,
        Anisotropic = 4,
        HighQualityCubic = 5,
    }

    public enum MeasuringMode
    {
        Natural = 0,
        GdiClassic = 1,
        GdiNatural = 2,
    }

    public enum OpacityMaskContent
    {
        Graphics = 0,
        TextNatural = 1,
        TextGdiCompatible = 2,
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

    public struct BrushProperties
    {
        public float Opacity;
        public RawMatrix3x2 Transform;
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
        public RawVector2 Point;
        public float RadiusX;
        public float RadiusY;
    }

    public struct RoundedRectangle
    {
        public RawRectangleF Rect;
        public float RadiusX;
        public float RadiusY;
    }
}
