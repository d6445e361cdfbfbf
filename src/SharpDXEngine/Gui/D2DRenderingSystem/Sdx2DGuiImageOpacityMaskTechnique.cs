/*
 * Draws a Direct2D bitmap either through an opacity mask or clipped to a mask rectangle, painting
 * with a bitmap brush whose transform places the image. Update stores the bitmap, sizes the source
 * rectangle to it, and creates the single brush or points it at the new bitmap. UpdateTransform
 * stores the destination and mask rectangles and pushes a scale, flip and offset transform onto
 * that brush. Draw then picks the path from the request's GeometryMask flag. Update must come
 * before UpdateTransform, because the transform reaches the brush only once the brush exists.
 */
using System;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Maths;
using Torrarex.SharpDXEngine.Core;
using SharpDX;
using Bitmap1 = SharpDX.Direct2D1.Bitmap1;
using BitmapBrush1 = SharpDX.Direct2D1.BitmapBrush1;
using BitmapBrushProperties1 = SharpDX.Direct2D1.BitmapBrushProperties1;
using DeviceContext = SharpDX.Direct2D1.DeviceContext;
using ExtendMode = SharpDX.Direct2D1.ExtendMode;
using InterpolationMode = SharpDX.Direct2D1.InterpolationMode;
using OpacityMaskContent = SharpDX.Direct2D1.OpacityMaskContent;
using RectangleGeometry = SharpDX.Direct2D1.RectangleGeometry;
using SolidColorBrush = SharpDX.Direct2D1.SolidColorBrush;
using Vector2 = Torrarex.GameEngine.Maths.Vector2;
using Color4 = SharpDX.Color4;
using RectangleF = SharpDX.RectangleF;
using Matrix3x2 = SharpDX.Matrix3x2;

namespace Torrarex.SharpDXEngine.Gui.D2DRenderingSystem
{
    public class Sdx2DGuiImageOpacityMaskTechnique : IDisposable
    {
        /// <summary>
        /// Initial brush settings; Update overrides both extend modes for each request.
        /// </summary>
        private readonly BitmapBrushProperties1 _bitmapBrushProperties = new BitmapBrushProperties1
        {
            ExtendModeX = ExtendMode.Clamp,
            ExtendModeY = ExtendMode.Clamp,
            InterpolationMode = InterpolationMode.Linear
        };

        #region Fields

        private DeviceContext _context;
        private Bitmap1 _bitmap;
        private BitmapBrush1 _bitmapBrush;
        /// <summary>
        /// Destination in render target coordinates, taken unchanged from UpdateTransform.
        /// </summary>
        private RectangleF _destRect;
        /// <summary>
        /// Whole-bitmap source rectangle in pixels, rebuilt by Update.
        /// </summary>
        private RectangleF _sourceRect;
        private Matrix3x2 _transform;
        private SolidColorBrush _colorBrush;
        /// <summary>
        /// Clip rectangle used when the request sets GeometryMask.
        /// </summary>
        private RectangleF _rectangleMask;

        #endregion

        public Sdx2DGuiImageOpacityMaskTechnique(DeviceContext context)
        {
            _context = context;
            _destRect = new RectangleF();
            _sourceRect = new RectangleF();
            _colorBrush = new SolidColorBrush(context, new Color4(0xff000000));
            _rectangleMask = new RectangleF(0.0f,0.0f,0.0f,0.0f);
        }

        public void UpdateTransform(RectangleF rect, RectangleF maskRect,Vector2 scale, float flipX, float flipY)
        {
            _destRect = rect;
            _rectangleMask = maskRect;

            // Each axis gets scale times flip (+1 or -1), then a translation to the destination's
            // top-left corner. With scale 2 and flipX -1, brush pixels run leftward from Left at
            // twice their size.
            _transform.M11 = scale.X * flipX;
            _transform.M12 = 0.0f;
            _transform.M21 = 0.0f;
            _transform.M22 = scale.Y * flipY;
            _transform.M31 = _destRect.Left;
            _transform.M32 = _destRect.Top;

            // Before the first Update there is no brush, so the transform is only stored.
            if (_bitmapBrush != null)
            {
                _bitmapBrush.Transform = _transform;
            }
        }

        public void Draw(IImageRenderRequest request)
        {
            // disable anti-aliasing while drawing

            _context.AntialiasMode = SharpDX.Direct2D1.AntialiasMode.Aliased;

            if (request.GeometryMask)
            {
                // The mask rectangle is filled with the bitmap brush, which also serves as the
                // opacity brush. Only pixels inside the rectangle show the image, positioned by
                // the brush transform.
                using (var rectGeometry = new RectangleGeometry(_context.Factory,_rectangleMask))
                {
                    _context.FillGeometry(rectGeometry, _bitmapBrush, _bitmapBrush);
                }
            }
            else
            {
                // The bitmap acts as the mask over its whole source rectangle, stretched onto the
                // destination, and the bitmap brush supplies the colour.
                _context.FillOpacityMask(_bitmap, _bitmapBrush, OpacityMaskContent.Graphics, _destRect, _sourceRect);
            }

            // restore anti-aliasing
            _context.AntialiasMode = SharpDX.Direct2D1.AntialiasMode.PerPrimitive;
        }

        public void Update(Bitmap1 bitmap, IImageRenderRequest request)
        {
            _bitmap = bitmap;
            // For a 256 x 128 bitmap the source rectangle becomes (0, 0, 256, 128).
            _sourceRect.Left = 0;
            _sourceRect.Top = 0;
            using (var surface = bitmap.Surface)
            {
                _sourceRect.Right = surface.Description.Width;
                _sourceRect.Bottom = surface.Description.Height;
            }

            // One brush is kept and pointed at each new bitmap rather than rebuilt.
            if (_bitmapBrush != null)
            {
                _bitmapBrush.Bitmap = bitmap;
            }
            else
            {
                _bitmapBrush = new BitmapBrush1(_context, bitmap, _bitmapBrushProperties);
            }

            // Clamp extends the edge pixels past the bitmap for the geometry path; Wrap tiles the
            // bitmap for the opacity-mask path.
            _bitmapBrush.ExtendModeX = request.GeometryMask ? ExtendMode.Clamp : ExtendMode.Wrap;
            _bitmapBrush.ExtendModeY = request.GeometryMask ? ExtendMode.Clamp : ExtendMode.Wrap;

        }

        public void Dispose()
        {
            // dispose
            _context = null;

            // Each member is nulled after disposal, so a second Dispose skips it.
            if (_bitmap!=null)
            {
                _bitmap.Dispose();
                _bitmap = null;
            }
            if (_bitmapBrush != null)
            {
                _bitmapBrush.Dispose();
                _bitmapBrush = null;
            }
            if (_colorBrush != null)
            {
                _colorBrush.Dispose();
                _colorBrush = null;
            }
        }
    }
}
