// Stand-in for SharpDX 4 (not the real library): Direct2D images, bitmaps, brushes, geometries and effects.
// They keep what the recorded commands and the code read; a Bitmap1 over a DXGI surface refers to that surface's texture.
using System.Collections.Generic;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct2D1
{
    public class Image : Resource
    {
    }

    public class Bitmap : Image
    {
    }

    public class Bitmap1 : Bitmap
    {
        public Bitmap1(DeviceContext deviceContext, Surface surface, BitmapProperties1 bitmapProperties)
        {
            Surface = surface;
            PixelFormat = bitmapProperties.PixelFormat;
        }

        /// <summary>The surface given; its Texture is the memory this bitmap shows.</summary>
        public Surface Surface { get; }

        public PixelFormat PixelFormat { get; }
    }

    public abstract class Brush : Resource
    {
        public RawMatrix3x2 Transform { get; set; } = new RawMatrix3x2(1, 0, 0, 1, 0, 0);

        internal Brush Snapshot() => (Brush)MemberwiseClone();
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(RenderTarget renderTarget, RawColor4 color)
        {
            Color = color;
        }

        public RawColor4 Color { get; set; }
    }

    public class BitmapBrush : Brush
    {
        public Bitmap Bitmap { get; set; }

        public ExtendMode ExtendModeX { get; set; }

        public ExtendMode ExtendModeY { get; set; }
    }

    public class BitmapBrush1 : BitmapBrush
    {
        public BitmapBrush1(DeviceContext context, Bitmap1 bitmap, BitmapBrushProperties1 bitmapBrushProperties)
        {
            Bitmap = bitmap;
            ExtendModeX = bitmapBrushProperties.ExtendModeX;
            ExtendModeY = bitmapBrushProperties.ExtendModeY;
        }
    }

    public class GradientStopCollection : Resource
    {
        public GradientStopCollection(RenderTarget renderTarget, GradientStop[] gradientStops, Gamma colorInterpolationGamma, ExtendMode extendMode)
        {
            GradientStops = (GradientStop[])gradientStops.Clone();
        }

        /// <summary>Stand-in member: a copy of the stops given.</summary>
        public GradientStop[] GradientStops { get; }
    }

    public class LinearGradientBrush : Brush
    {
        public LinearGradientBrush(RenderTarget renderTarget, LinearGradientBrushProperties linearGradientBrushProperties, GradientStopCollection gradientStopCollection)
        {
            StartPoint = linearGradientBrushProperties.StartPoint;
            EndPoint = linearGradientBrushProperties.EndPoint;
            GradientStopCollection = gradientStopCollection;
        }

        public RawVector2 StartPoint { get; set; }

        public RawVector2 EndPoint { get; set; }

        public GradientStopCollection GradientStopCollection { get; }
    }

    public abstract class Geometry : Resource
    {
    }

    public class RectangleGeometry : Geometry
    {
        public RectangleGeometry(Factory1 factory, RawRectangleF rectangle)
        {
            Rectangle = rectangle;
        }

        public RawRectangleF Rectangle { get; }
    }

    public class TransformedGeometry : Geometry
    {
        public TransformedGeometry(Factory1 factory, Geometry sourceGeometry, RawMatrix3x2 transform)
        {
            SourceGeometry = sourceGeometry;
            Transform = transform;
        }

        public Geometry SourceGeometry { get; }

        public RawMatrix3x2 Transform { get; }
    }

    public interface SimplifiedGeometrySink : System.IDisposable
    {
        void BeginFigure(RawVector2 startPoint, FigureBegin figureBegin);

        void AddLines(RawVector2[] points);

        void EndFigure(FigureEnd figureEnd);

        void Close();
    }

    public interface GeometrySink : SimplifiedGeometrySink
    {
    }

    /// <summary>A geometry of figures, each the list of its points (start point first), written through Open().</summary>
    public class PathGeometry : Geometry
    {
        public PathGeometry(Factory1 factory)
        {
        }

        /// <summary>Stand-in member: the figures written; a closed figure ends with its start point again.</summary>
        public List<List<RawVector2>> Figures { get; } = new List<List<RawVector2>>();

        public GeometrySink Open() => new Sink(this);

        private sealed class Sink : GeometrySink
        {
            private readonly PathGeometry _path;

            public Sink(PathGeometry path)
            {
                _path = path;
            }

            public void BeginFigure(RawVector2 startPoint, FigureBegin figureBegin) => _path.Figures.Add(new List<RawVector2> { startPoint });

            public void AddLines(RawVector2[] points) => _path.Figures[^1].AddRange(points);

            public void EndFigure(FigureEnd figureEnd)
            {
                if (figureEnd == FigureEnd.Closed)
                {
                    _path.Figures[^1].Add(_path.Figures[^1][0]);
                }
            }

            public void Close()
            {
            }

            public void Dispose()
            {
            }
        }
    }

    /// <summary>Keeps its inputs; Output is an Image view of the effect (Output.QueryInterface&lt;Effect&gt;() gives it back).</summary>
    public abstract class Effect : Resource
    {
        /// <summary>Stand-in member: the inputs set, by index.</summary>
        public List<Image> Inputs { get; } = new List<Image>();

        public bool Cached { get; set; }

        public Image Output => QueryInterface<Image>();

        public void SetInput(int index, Image input, RawBool invalidate)
        {
            while (Inputs.Count <= index)
            {
                Inputs.Add(null);
            }
            Inputs[index] = input;
        }
    }
}
