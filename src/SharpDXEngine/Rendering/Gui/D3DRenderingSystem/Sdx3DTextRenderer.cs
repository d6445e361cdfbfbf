/*
 * Turns each text request into a textured sprite. Each request gets a TextImage holding a Direct3D
 * texture wrapped as a Direct2D bitmap; the 2D text renderer draws the text into that bitmap, and
 * a SpriteRenderer shows the texture through the image's TexturedMaterial. Draw gets or creates
 * the image from the entity cache, matches the material's alpha and brightness to the request,
 * redraws the text, then places and draws the sprite. The text is redrawn on every Draw, but the
 * bitmap is rebuilt only when the rounded box size changes. ClearCache disposes every image,
 * releasing its texture resource.
 */
using System;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Gui.D2DRenderingSystem;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.SharpDXEngine.Rendering.Textures;
using SharpDX.Direct2D1;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using AlphaMode = SharpDX.Direct2D1.AlphaMode;
using BindFlags = SharpDX.Direct3D11.BindFlags;
using CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags;
using ResourceUsage = SharpDX.Direct3D11.ResourceUsage;
using Texture2D = SharpDX.Direct3D11.Texture2D;
using Texture2DDescription = SharpDX.Direct3D11.Texture2DDescription;

namespace Torrarex.SharpDXEngine.Gui.D3DRenderingSystem
{
    /// <summary>
    /// Draws each text request with the Direct2D text renderer into a texture of the request's size (one per request id),
    /// then shows that texture on a sprite placed by the request's world matrix.
    /// </summary>
    public class Sdx3DTextRenderer : Sdx3DRendererBase
    {
        private readonly SpriteRenderer _spriteRenderer;

        private readonly EntityCache<TextImage> _images;

        private Sdx2DGuiTextRenderer _textRenderer;

        public Sdx3DTextRenderer(RenderContext context) : base(RendererTypes.TextImageRenderer, context)
        {
            // Culling is off, so the quad is drawn whichever way the world matrix turns it.
            _spriteRenderer = new SpriteRenderer { CullMode = CullMode.None };
            _images = new EntityCache<TextImage>();
            _textRenderer = new Sdx2DGuiTextRenderer(context);
            _spriteRenderer.Load();
        }

        public override void Draw(IRenderRequest request, float depth)
        {
            var textRequest = (ITextRenderRequest)request;
            // Empty or null text returns before any image is looked up or created.
            if (string.IsNullOrEmpty(textRequest.Text))
            {
                return;
            }

            // A true result means a new cache entry, which still needs its texture resource and
            // material.
            if (_images.CreateOrGetFromCache(request, out TextImage image))
            {
                image.Create(request, Context.Devices);
            }

            var material = image.Material;
            if (material.CombinedAlpha != request.Alpha)
            {
                material.CombinedAlpha = request.Alpha;
            }
            // Brightness should be DisabledBrightness while the request is disabled and 0
            // otherwise. It is written only when it differs from that value.
            if ((material.Brightness != request.DisabledBrightness && request.Disabled) || (material.Brightness != 0f && !request.Disabled))
            {
                material.Brightness = request.Disabled ? request.DisabledBrightness : 0f;
            }

            DrawText(textRequest, image, depth);

            // The text is already drawn into the texture at this point, so a sprite renderer that
            // is still loading only skips showing it this time.
            if (!_spriteRenderer.IsLoaded)
            {
                return;
            }

            World = request.World;
            _spriteRenderer.UpdateTransform(ref World);
            _spriteRenderer.Depth = depth;
            Context.ConstantBufferPerFrame2D.UpdateValue(ref Context.ConstantsPerFrame2D, Context);

            const ShaderTechnique technique = ShaderTechnique.Default;
            // The sprite is drawn only when the material prepares, has an effect, and that effect
            // applies.
            if (material.PrepareDraw(_spriteRenderer, technique, Context) && material.Effect != null && material.Effect.Apply(_spriteRenderer, material, technique, Context))
            {
                _spriteRenderer.Draw(material, technique, Context);
            }
        }

        // The 2D text renderer draws at the request's position: a translation brings that position to the bitmap's corner.
        private void DrawText(ITextRenderRequest request, TextImage image, float depth)
        {
            var box = request.BoundingBox;
            // The bitmap size is the box rounded up, with a minimum of 1: a box 10.2 wide and 0
            // high gives 11 by 1.
            image.Resize(Context.Devices, Math.Max(1, (int)Math.Ceiling(box.Width)), Math.Max(1, (int)Math.Ceiling(box.Height)));

            var context2D = Context.Devices.Context2D;
            // The previous target is restored at the end, so other Direct2D drawing on this
            // context keeps its own target.
            var previousTarget = context2D.Target;

            context2D.Target = image.Bitmap;
            context2D.BeginDraw();
            context2D.Clear(new RawColor4(0f, 0f, 0f, 0f));
            // The translation moves by minus the box's corner, so text at (100, 40) lands at the
            // bitmap's (0, 0).
            context2D.Transform = new RawMatrix3x2(1, 0, 0, 1, -box.Minimum.X, -box.Minimum.Y);
            _textRenderer.Draw(request, depth);
            // The transform is reset before EndDraw, so later Direct2D drawing on this context is
            // not offset.
            context2D.Transform = SharpDX.Matrix3x2.Identity;
            context2D.EndDraw();
            context2D.Target = previousTarget;
        }

        public override void ClearCache()
        {
            // Images are disposed before the cache is cleared, so each one releases its bitmap and
            // texture resource.
            _images.ExecuteElementsDispose();
            _images.Clear();
        }

        protected override void DisposeManagedResources()
        {
            ClearCache();
            _images.Dispose();
            _spriteRenderer.Dispose();
            _textRenderer.Dispose();
            _textRenderer = null;

            base.DisposeManagedResources();
        }

        /// <summary>The texture one text request is drawn into, its Direct2D bitmap and the material showing it.</summary>
        private class TextImage : IDisposable
        {
            /// <summary>
            /// Target lets Direct2D draw into the bitmap, and CannotDraw keeps it from being used
            /// as a Direct2D source. Premultiplied BGRA matches the texture's format, and 96 DPI
            /// makes one Direct2D unit equal one pixel.
            /// </summary>
            private static readonly BitmapProperties1 TargetProperties = new BitmapProperties1
            {
                BitmapOptions = BitmapOptions.Target | BitmapOptions.CannotDraw,
                PixelFormat = new PixelFormat(Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied),
                DpiX = 96,
                DpiY = 96
            };

            private string _resourcePath;
            private Texture2DResourcePackage _package;
            private int _width;
            private int _height;

            public Bitmap1 Bitmap { get; private set; }

            public TexturedMaterial Material { get; private set; }

            public void Create(IRenderRequest request, RenderDeviceManager devices)
            {
                // A new GUID makes each image's resource path unique, so no two images share a
                // texture package.
                _resourcePath = "GUI_TEXT_" + Guid.NewGuid();
                _package = EngineManagers.Resources.AddResource(_resourcePath, typeof(TextureResourceLoader), new Texture2DResourcePackage(devices))
                    .Read<Texture2DResourcePackage>();

                Material = new TexturedMaterial
                {
                    TextureAlphaEnabled = true,
                    BlendMode = request.BlendMode,
                    CombinedAlpha = request.Alpha
                };
                Material.Sampler.Smoothing = TextureSamplerSmoothingMode.Linear;
                // The material refers to the texture by resource path, not by the texture object
                // itself.
                Material.SetTexture(_resourcePath);
                Material.Load();
            }

            public void Resize(RenderDeviceManager devices, int width, int height)
            {
                // The first call always builds, since Bitmap starts null. Later calls rebuild only
                // when the size changes.
                if (Bitmap != null && width == _width && height == _height)
                {
                    return;
                }

                _width = width;
                _height = height;

                // The texture is bound both as a render target, for Direct2D drawing, and as a
                // shader resource, for the material.
                var texture = new Texture2D(devices.Device3D, new Texture2DDescription
                {
                    Format = Format.B8G8R8A8_UNorm,
                    Width = width,
                    Height = height,
                    MipLevels = 1,
                    ArraySize = 1,
                    SampleDescription = new SampleDescription(1, 0),
                    BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                    Usage = ResourceUsage.Default,
                    CpuAccessFlags = CpuAccessFlags.None
                });

                Bitmap?.Dispose();
                // The DXGI surface is needed only to create the bitmap and is released right
                // after.
                using (var surface = texture.QueryInterface<Surface>())
                {
                    Bitmap = new Bitmap1(devices.Context2D, surface, TargetProperties);
                }

                // The package owns the texture from here and disposes the previous one.
                _package.UpdateTexture(texture, null, true);
            }

            public void Dispose()
            {
                Bitmap?.Dispose();
                Bitmap = null;
                EngineManagers.Resources.ReleaseResource(_resourcePath);
                _package = null;
            }
        }
    }
}
