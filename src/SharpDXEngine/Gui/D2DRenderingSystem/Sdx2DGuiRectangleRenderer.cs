/*
 * Fills GUI rectangle requests on the Direct2D context with either one solid colour or a vertical
 * two-colour linear gradient. Draw skips requests whose solid and both gradient colours are fully
 * transparent. Otherwise it copies the bounding box into a rectangle, writes it back onto the
 * request, and fills it. The solid brush is reused with a new colour for each request. The
 * gradient brush and its stop collection are rebuilt only when the stop colours or the rectangle's
 * top and bottom differ from the last ones. All brushes are created on the context in the
 * constructor and released in DisposeManagedResources.
 */
using Torrarex.GameEngine.Gui.Render;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Maths;
using Torrarex.SharpDXEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Core;
using SharpDX;
using SharpDX.Direct2D1;
using BitmapInterpolationMode = SharpDX.Direct2D1.BitmapInterpolationMode;
using BrushProperties = SharpDX.Direct2D1.BrushProperties;
using DeviceContext = SharpDX.Direct2D1.DeviceContext;
using Ellipse = SharpDX.Direct2D1.Ellipse;
using RoundedRectangle = SharpDX.Direct2D1.RoundedRectangle;
using Rectangle = SharpDX.Rectangle;
using BlendMode = Torrarex.GameEngine.Gui.Controls.BlendMode;
using LinearGradientBrush = SharpDX.Direct2D1.LinearGradientBrush;
using LinearGradientBrushProperties = SharpDX.Direct2D1.LinearGradientBrushProperties;
using GradientStop = SharpDX.Direct2D1.GradientStop;
using GradientStopCollection = SharpDX.Direct2D1.GradientStopCollection;
using Brush = SharpDX.Direct2D1.Brush;
using Color4 = SharpDX.Color4;
using Gamma = SharpDX.Direct2D1.Gamma;
using ExtendMode = SharpDX.Direct2D1.ExtendMode;
using SolidColorBrush = SharpDX.Direct2D1.SolidColorBrush;
using BoundingBox = Torrarex.GameEngine.Maths.BoundingBox;
using RectangleF = SharpDX.RectangleF;

using Vector2 = SharpDX.Vector2;

namespace Torrarex.SharpDXEngine.Gui.D2DRenderingSystem
{
    class Sdx2DGuiRectangleRenderer : GuiRenderer
    {
        private DeviceContext _context;
        private RectangleF _rect;
        private SolidColorBrush _brush;
        private LinearGradientBrush _linearGradientBrush;
        private GradientStopCollection _gradientStopCollection;
        /// <summary>
        /// Once a gradient is drawn, start and end differ only in Y, so colour changes from top to
        /// bottom while X stays 0.
        /// </summary>
        private LinearGradientBrushProperties _linearGradientBrushProperties = new LinearGradientBrushProperties
        {
            StartPoint = new Vector2(0.0f, 0.0f),
            EndPoint = new Vector2(0.0f, 0.0f)
        };

        /// <summary>
        /// Index 0 at position 0 holds the start colour and index 1 at position 1 holds the end
        /// colour. The array also keeps the last-used colours for comparison.
        /// </summary>
        private GradientStop[] _gradientStops = new GradientStop[2];

        public Sdx2DGuiRectangleRenderer(RenderContext context) : base(RendererTypes.Rectangle)
        {
            _context = context.Devices.Context2D;
            _rect = new RectangleF();
            // The colour is set for each request before the fill.
            _brush = new SolidColorBrush(_context, new Color4(0.0f, 0.0f, 0.0f, 0.0f));

            _gradientStops[0].Color = new Color4(0.0f, 0.0f, 0.0f, 1.0f);
            _gradientStops[0].Position = 0.0f;

            _gradientStops[1].Color = new Color4(0.0f, 0.0f, 0.0f, 0.0f);
            _gradientStops[1].Position = 1.0f;

            // Stops run from opaque black to transparent black until a request supplies its own
            // colours.
            _gradientStopCollection = new GradientStopCollection(_context, _gradientStops, Gamma.Linear, ExtendMode.Wrap);

            _linearGradientBrush = new LinearGradientBrush(_context, _linearGradientBrushProperties, _gradientStopCollection);
        }

        public override void Draw(IRenderRequest request, float depth)
        {
            var rectRequest = (IRectangleRenderRequest)request;

            // no need to draw - transparent :)

            if (rectRequest.Color.Alpha == 0.0f &&  rectRequest.GradientFrom.Alpha == 0.0f && rectRequest.GradientTo.Alpha == 0.0f )
            {
                return;
            }

            UpdatePosition(rectRequest);

            if (rectRequest.Gradient)
            {
                UpdateLinearGradientBrush(rectRequest);

                _context.FillRectangle(_rect, _linearGradientBrush);
            }
            else
            {
                _brush.Color = SharpDXConverters.FromColor4(rectRequest.Color);
                _context.FillRectangle(_rect, _brush);
            }

        }

        private void UpdatePosition(IRectangleRenderRequest request)
        {
            _rect.Left = request.BoundingBox.Minimum.X;
            _rect.Right = request.BoundingBox.Maximum.X;
            _rect.Top = request.BoundingBox.Minimum.Y;
            _rect.Bottom = request.BoundingBox.Maximum.Y;

            // The request's box is rewritten from the rectangle with both Z values set to 0.
            request.BoundingBox = new BoundingBox(_rect.Left, _rect.Top, 0.0f, _rect.Right, _rect.Bottom, 0.0f);
        }

        private void UpdateLinearGradientBrush(IRectangleRenderRequest rectRequest)
        {
            var needsUpdate = false;
            var geometryNeedsUpdate = false;

            // Colours are compared against the stored stops, so an unchanged gradient keeps the
            // existing collection.
            if (!CompareColors(rectRequest.GradientFrom, _gradientStops[0].Color) || !CompareColors(rectRequest.GradientTo,_gradientStops[1].Color))
            {
                needsUpdate = true;

                if (_linearGradientBrush != null)
                {
                    // The brush is built from the collection, so it is released before the
                    // collection is replaced.
                    _linearGradientBrush.Dispose();
                    _linearGradientBrush = null;
                }

                _gradientStopCollection.Dispose();
                _gradientStopCollection = null;

                _gradientStops[0].Color = SharpDXConverters.FromColor4(rectRequest.GradientFrom);
                _gradientStops[1].Color = SharpDXConverters.FromColor4(rectRequest.GradientTo);

                // Same linear gamma and Wrap extend as in the constructor.
                _gradientStopCollection = new GradientStopCollection(_context, _gradientStops, Gamma.Linear, ExtendMode.Wrap);

            }

            // The gradient spans the rectangle's height, so a change in top or bottom needs a new
            // brush, while changes in X do not.
            if (_rect.Bottom !=_linearGradientBrushProperties.EndPoint.Y || _rect.Top != _linearGradientBrushProperties.StartPoint.Y)
            {
                geometryNeedsUpdate = true;

                if (_linearGradientBrush != null)
                {
                    _linearGradientBrush.Dispose();
                    _linearGradientBrush = null;
                }

                // For example, top 20 and bottom 120 give start (0, 20) and end (0, 120), so y 70
                // gets an even blend of the two colours.
                _linearGradientBrushProperties.StartPoint.Y = _rect.Top;
                _linearGradientBrushProperties.EndPoint.Y = _rect.Bottom;
            }

            // Either change has left the brush null, so a new one is made from the current
            // properties and collection.
            if (needsUpdate || geometryNeedsUpdate)
            {
                _linearGradientBrush = new LinearGradientBrush(_context, _linearGradientBrushProperties, _gradientStopCollection);
            }
        }

        private bool CompareColors(GameEngine.Maths.Color4 first, Color4 second)
        {
            // Channels must match exactly as floats; any difference counts as a change.
            return first.Red == second.Red && first.Green == second.Green && first.Blue == second.Blue && first.Alpha == second.Alpha;
        }

        protected override void DisposeManagedResources()
        {
            // dispose resources

            _context = null;

            // Each member is nulled after disposal, so repeated disposal skips it.
            if (_brush != null)
            {
                _brush.Dispose();
                _brush = null;
            }

            if (_linearGradientBrush != null)
            {
                _linearGradientBrush.Dispose();
                _linearGradientBrush = null;
            }
            if (_gradientStopCollection != null)
            {
                _gradientStopCollection.Dispose();
                _gradientStopCollection = null;
            }

            _gradientStops = null;

            base.DisposeManagedResources();
        }
    }
}
