/*
 * Renders the GUI with Direct2D into an offscreen bitmap that wraps a Direct3D 11 texture, and
 * shows that texture in the scene through a centred sprite node. The constructor registers the
 * image, rectangle and text renderers and subscribes to display resizes. Initialize must then run
 * once to publish the texture as a named resource, add the sprite node to the scene root and build
 * the first target. Draw clears the target to transparent and sends every control's render
 * requests to the renderer registered for their type. A resize rebuilds the texture and target at
 * the new size and recentres the sprite.
 */
using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Controls;
using Torrarex.GameEngine.Gui.Render;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Scenes.Resources;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Textures;
using SharpDX.Direct2D1;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Bitmap1 = SharpDX.Direct2D1.Bitmap1;
using BitmapProperties1 = SharpDX.Direct2D1.BitmapProperties1;
using BitmapOptions = SharpDX.Direct2D1.BitmapOptions;
using AlphaMode = SharpDX.Direct2D1.AlphaMode;
using Bitmap = SharpDX.Direct2D1.Bitmap;
using Device = SharpDX.Direct3D11.Device;
using DeviceContext = SharpDX.Direct2D1.DeviceContext;
using Image = SharpDX.Direct2D1.Image;
using Resource = SharpDX.Direct2D1.Resource;
using Texture2D = SharpDX.Direct3D11.Texture2D;
using Texture2DDescription = SharpDX.Direct3D11.Texture2DDescription;
using ResourceUsage = SharpDX.Direct3D11.ResourceUsage;
using ComObject = SharpDX.ComObject;
using DisposeBase = SharpDX.DisposeBase;
using Format = SharpDX.DXGI.Format;
using SampleDescription = SharpDX.DXGI.SampleDescription;
using RenderTarget = SharpDX.Direct2D1.RenderTarget;

namespace Torrarex.SharpDXEngine.Gui.D2DRenderingSystem
{
    public class Sdx2DGuiRenderingSystem : GuiRenderingSystem
    {
        #region Fields

        private readonly RenderDeviceManager _devices;
        /// <summary>
        /// Direct2D bitmap over the output texture; Draw renders into it, and
        /// CreateWindowDependentResources replaces it on every resize.
        /// </summary>
        private Bitmap1 _target;
      
        /// <summary>
        /// Resource package holding the output texture; the sprite node is created with the same
        /// resource name.
        /// </summary>
        private Texture2DResourcePackage _texture2DResourcePackage;
        private SpriteNode _uiNode;

        #endregion

        public Sdx2DGuiRenderingSystem(RenderContext context, Scene scene) : base(GuiRenderingSystemTypes.Direct2D)
        {
            // register: display events
            EngineManagers.Display.SizeChanged += DisplayOnSizeChanged;

            // register: default renderers
            RegisterGuiRenderer(new Sdx2DGuiImageRenderer(context));
            RegisterGuiRenderer(new Sdx2DGuiRectangleRenderer(context));
            RegisterGuiRenderer(new Sdx2DGuiTextRenderer(context));

            _devices = context.Devices;
        }
        
        /// <summary>
        /// Order matters here: the resource package must exist before
        /// CreateWindowDependentResources hands it a texture, and the node must exist before any
        /// resize handler runs.
        /// </summary>
        public override void Initialize(Scene scene)
        {
            // add resource to EngineManagers

            _texture2DResourcePackage =
                EngineManagers.Resources.AddResource("GUI_RENDER_MANAGER_OUTPUT", typeof(TextureResourceLoader),
                        new Texture2DResourcePackage(_devices))
                    .Read<Texture2DResourcePackage>();

            // The node sits on a layer just below int.MaxValue and is centred on the display, and
            // with InputEnabled off the sprite itself ignores input.
            _uiNode = new SpriteNode("GUI_RENDER_MANAGER_OUTPUT")
            {
                Layer = int.MaxValue - 1,
                TextureAlphaEnabled = true,
                X = EngineManagers.Display.Width * 0.5f,
                Y = EngineManagers.Display.Height * 0.5f,
                InputEnabled = false
            };

            // add output to scene
            scene.Root.AddChild(_uiNode);

            // always create dependent resources for system

            CreateWindowDependentResources(EngineManagers.Display.Width, EngineManagers.Display.Height);
        }

        /// <summary>
        /// Requests are drawn in control order, then in each control's request order, so later ones
        /// paint over earlier ones.
        /// </summary>
        public override void Draw(List<IControl> controls)
        {
            // render all controls on back buffer

            _devices.Context2D.Target = _target;

            _devices.Context2D.BeginDraw();
            // Clearing to fully transparent lets the scene show through wherever no control draws,
            // since the sprite has texture alpha enabled.
            _devices.Context2D.Clear(new SharpDX.Color4(0.0f, 0.0f, 0.0f, 0.0f));

            // process all render requests, current 
            // example casting to appropriate execution

            foreach (var control in controls)
            {
                foreach (var request in control.GetRenderRequests())
                {
                    // Renderers are found by request type; an unregistered type throws
                    // ArgumentException, and the exception leaves Draw.
                    var renderer = GetRenderer(request.Type);

                    if (renderer == null)
                    {
                        throw new ArgumentException(string.Format("Unable to execute render request renderer with type {0} not found", request.Type));
                    }

                    // Depth is always passed as 0.
                    renderer.Draw(request, 0.0f);
                }
            }

            _devices.Context2D.EndDraw();

            // Marks the GUI graph as redrawn once EndDraw has run.
            GuiGraphDirty = false;
        }
        
        protected override void DisposeManagedResources()
        {
            // unregister: display events
            EngineManagers.Display.SizeChanged -= DisplayOnSizeChanged;

            // dispose
            if (_target != null)
            {
                _target.Dispose();
                _target = null;
            }

            // free node

            _texture2DResourcePackage = null; // owned by EngineManagers Resources

            // The node must still be attached, as it is after Initialize, because its parent
            // removes it.
            _uiNode.Parent.RemoveChild(_uiNode);
            _uiNode = null;

            base.DisposeManagedResources();
        }

        private void CreateWindowDependentResources(int width, int height)
        {
            // Any earlier target is released before the replacement is built.
            if (_target != null)
            {
                _target.Dispose();
                _target = null;
            }

            // Target lets the context render into the bitmap, and CannotDraw means it cannot be
            // used as a source image; DPI follows the display.
            var targetProperties = new BitmapProperties1
            {
                BitmapOptions = BitmapOptions.Target | BitmapOptions.CannotDraw,
                PixelFormat = new PixelFormat(Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied),
                DpiX = EngineManagers.Display.Dpi,
                DpiY = EngineManagers.Display.Dpi
            };

            // The texture format matches the bitmap's B8G8R8A8 target. RenderTarget binding lets
            // Direct2D draw into it, and ShaderResource lets it be sampled; one mip level and one
            // sample keep it a plain 2D surface.
            var d3DTexture2DTexture = new Texture2D(_devices.Device3D, new Texture2DDescription
            {
                Format = Format.B8G8R8A8_UNorm,
                Width = width,
                Height = height,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription = new SampleDescription(1, 0),
                BindFlags = SharpDX.Direct3D11.BindFlags.RenderTarget | SharpDX.Direct3D11.BindFlags.ShaderResource,
                Usage = ResourceUsage.Default,
                CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None,
            });


            // The bitmap shares the texture's memory through its DXGI surface, and the surface
            // reference is released once the bitmap exists.
            using (var surface = d3DTexture2DTexture.QueryInterface<Surface>())
            {
                _target = new Bitmap1(_devices.Context2D, surface, targetProperties);
            }

            // Hands the new texture to the resource package that the sprite node reads.
            _texture2DResourcePackage.UpdateTexture(d3DTexture2DTexture, null, true);

            // update EngineManagers root node size 
            EngineManagers.Gui.GuiRoot.Width = width;
            EngineManagers.Gui.GuiRoot.Height = height;
        }

        #region Event handlers


        /// <summary>
        /// Relies on Initialize having run, since it uses _uiNode and the resource package set
        /// there.
        /// </summary>
        private void DisplayOnSizeChanged(object sender, EventArgs eventArgs)
        {
            // The new size comes from the display; for example, 1920 x 1080 rebuilds the target at
            // that size and centres the node at (960, 540).
            var width = EngineManagers.Display.Width;
            var height = EngineManagers.Display.Height;

            // update gui system dependent resources

            CreateWindowDependentResources(width, height);

            // update positions
            _uiNode.X = width * 0.5f;
            _uiNode.Y = height * 0.5f;

            // update gui root
            EngineManagers.Gui.GuiRoot.Width = width;
            EngineManagers.Gui.GuiRoot.Height = height;
        }
        #endregion
    }
}
