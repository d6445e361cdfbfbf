/*
 * Renders GUI image requests by turning a texture resource into a cached Direct2D bitmap and
 * handing it to one of two drawing techniques. Draw first resolves the bitmap when the request's
 * image path differs from the remembered one. It then snaps the bounding and mask boxes to whole
 * pixels, passes them with scale and flips to the chosen technique, and draws. Each step switches
 * on the request's RenderingTechnique, so the effect-graph and opacity-mask helpers are updated
 * and drawn only for their own value. The renderer owns the bitmap cache and both helpers and
 * disposes them together.
 */
using System;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Controls;
using Torrarex.GameEngine.Gui.Render;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Scenes.Resources;
using Torrarex.SharpDXEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Textures;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DXGI;
using Bitmap1 = SharpDX.Direct2D1.Bitmap1;
using BitmapProperties1 = SharpDX.Direct2D1.BitmapProperties1;
using BitmapRenderTarget =SharpDX.Direct2D1.BitmapRenderTarget;
using BitmapOptions = SharpDX.Direct2D1.BitmapOptions;
using DeviceContext = SharpDX.Direct2D1.DeviceContext;
using Device = SharpDX.Direct3D11.Device;
using AlphaMode = SharpDX.Direct2D1.AlphaMode;
using Format = SharpDX.DXGI.Format;

namespace Torrarex.SharpDXEngine.Gui.D2DRenderingSystem
{
    class Sdx2DGuiImageRenderer : GuiRenderer
    {
        /// <summary>
        /// Template for bitmaps made from texture surfaces; UpdateRenderer replaces its pixel
        /// format with each texture's format before use.
        /// </summary>
        private readonly BitmapProperties1 _bitmapProperties = new BitmapProperties1
        {
            BitmapOptions = BitmapOptions.None,
            PixelFormat = new PixelFormat(Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied),
            DpiX = 96,
            DpiY = 96
        };


        private DeviceContext _context;
        private RectangleF _destRect;
        private RectangleF _rectangleMask;
        /// <summary>
        /// Image path compared against each request to decide whether the bitmap must be resolved
        /// again.
        /// </summary>
        private string _lastTexturePath = string.Empty;
        /// <summary>
        /// Bitmaps keyed by resource package id, so each texture is wrapped as a bitmap once and
        /// then reused.
        /// </summary>
        private BitmapCache _cache;
        private Sdx2DGuiImageEffectGraphTechnique _effectGraphTechnique;
        private Sdx2DGuiImageOpacityMaskTechnique _opacityMaskTechnique;

        public Sdx2DGuiImageRenderer(RenderContext context) : base(RendererTypes.Image)
        {        
            _context = context.Devices.Context2D;
            _destRect = new RectangleF();
            _rectangleMask = new RectangleF();
            _cache = new BitmapCache();
            _effectGraphTechnique = new Sdx2DGuiImageEffectGraphTechnique(context.Devices.Context2D);
            _opacityMaskTechnique = new Sdx2DGuiImageOpacityMaskTechnique(context.Devices.Context2D);
        }
        
        public override void Draw(IRenderRequest request, float depth)
        {
            // A request of any other type raises InvalidCastException here.
            var renderRequest = (IImageRenderRequest)request;

            if (renderRequest.Image != _lastTexturePath)
            {
                // When resolving fails, as with a null or empty path or a missing resource,
                // nothing is drawn for this request.
                if (!UpdateRenderer(renderRequest))
                {
                    return;
                }
            }

            // Position and transform are refreshed on every call, after the bitmap, because the
            // opacity-mask technique applies its transform only to a brush that its Update has
            // already created.
            UpdatePosition(renderRequest);
            DrawInternal(renderRequest.RenderingTechnique, renderRequest);

        }

        private void DrawInternal(ImageRenderingTechnique type, IImageRenderRequest request)
        {
            // Technique values other than the two handled draw nothing.
            switch (type)
            {
                case ImageRenderingTechnique.EffectGraph:

                    _effectGraphTechnique.Draw();
         
                    break;

                case ImageRenderingTechnique.OpacityMask:

                    _opacityMaskTechnique.Draw(request);

                    break;
            }
        }

        private void UpdateInternal(ImageRenderingTechnique type, IImageRenderRequest request, Bitmap1 bitmap)
        {
            switch (type)
            {
                case ImageRenderingTechnique.EffectGraph:

                    // The effect graph takes the bitmap through its Direct2D Image interface.
                    _effectGraphTechnique.Update(bitmap.QueryInterface<Image>());
                   
                    break;

                case ImageRenderingTechnique.OpacityMask:

                    _opacityMaskTechnique.Update(bitmap, request);

                    break;
            }
        }

        private void UpdateTransformInternal(ImageRenderingTechnique type, RectangleF rect, RectangleF maskRect, Torrarex.GameEngine.Maths.Vector2 scale, float flipX, float flipY)
        {
            switch (type)
            {
                case ImageRenderingTechnique.EffectGraph:

                    _effectGraphTechnique.UpdateTransform(rect,scale,flipX,flipY);
 
                    break;

                case ImageRenderingTechnique.OpacityMask:

                    _opacityMaskTechnique.UpdateTransform(rect,maskRect,scale,flipX,flipY);

                    break;
            }
        }

        /// <summary>
        /// Returns true only when the path resolves to a texture package; only then is the bitmap
        /// cached, handed to the technique and its size reported.
        /// </summary>
        private bool UpdateRenderer(IImageRenderRequest request)
        {
            // Null or empty paths report failure without touching the resource manager.
            if (string.IsNullOrEmpty(request.Image))
            {
                return false;
            }

            // create bitmap cache

            var textureHandle = EngineManagers.Resources.GetResource(request.Image);
            // A missing handle yields null here, so the method skips the update and returns false.
            var package = textureHandle?.Read<Texture2DResourcePackage>();

            if (package != null)
            {
                 // The bitmap takes the texture's own format, kept premultiplied; for example, a
                 // B8G8R8A8 texture yields a B8G8R8A8 premultiplied bitmap.
                 _bitmapProperties.PixelFormat = new PixelFormat(package.Texture.Description.Format, AlphaMode.Premultiplied);
                 var bitmap = _cache.GetCachedBitmap(package.Id);
                 if (bitmap == null)
                 {
                     // On a cache miss the texture's DXGI surface is wrapped as a bitmap sharing
                     // its pixels, and the surface reference is released once the bitmap exists.
                     using (var surface = package.Texture.QueryInterface<Surface>())
                     {
                         bitmap = _cache.Add(package.Id, new Bitmap1(_context, surface, _bitmapProperties));
                     }
                 }

                UpdateInternal(request.RenderingTechnique, request, bitmap);
                // The request is told the bitmap's pixel size, for example 256 x 128, along with
                // the path it belongs to.
                using (var surface = bitmap.Surface)
                {
                    request.InvokeImageSizeChanged(new Torrarex.GameEngine.Maths.Vector2(surface.Description.Width, surface.Description.Height),request.Image);
                }
                
            }

            return package != null;
        }

        private void UpdatePosition(IImageRenderRequest request)
        {
            // update destination position 

            _destRect.Left = (float)System.Math.Ceiling(request.BoundingBox.Minimum.X);
            _destRect.Right = (float)System.Math.Ceiling(request.BoundingBox.Maximum.X);
            _destRect.Top = (float)System.Math.Ceiling(request.BoundingBox.Minimum.Y);
            _destRect.Bottom = (float)System.Math.Ceiling(request.BoundingBox.Maximum.Y);

            // update mask rectangle

            _rectangleMask.Left = (float)System.Math.Ceiling(request.RectangleMaskGeometry.Minimum.X);
            _rectangleMask.Right = (float)System.Math.Ceiling(request.RectangleMaskGeometry.Maximum.X);
            _rectangleMask.Top = (float)System.Math.Ceiling(request.RectangleMaskGeometry.Minimum.Y);
            _rectangleMask.Bottom = (float)System.Math.Ceiling(request.RectangleMaskGeometry.Maximum.Y);
  
            // update transform 

            UpdateTransformInternal(request.RenderingTechnique, _destRect, _rectangleMask, request.Scale, request.FlipHorizontal ? -1 : 1, request.FlipVertical ? -1 : 1);
        }

        protected override void DisposeManagedResources()
        {
            // dispose resources

            _context = null;
            // The cache and both helpers are disposed before the base class runs its own cleanup.
            _cache.Dispose();
            _cache = null;
            _effectGraphTechnique.Dispose();
            _effectGraphTechnique = null;
            _opacityMaskTechnique.Dispose();
            _opacityMaskTechnique = null;

            base.DisposeManagedResources();
        }
    }
}
