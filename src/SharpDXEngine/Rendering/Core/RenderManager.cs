/*
 * Draws a scene every frame. Cameras, lights and visible nodes are gathered through one shared
 * scene-graph visitor, and the queued renderers are then drawn into each dirty render target.
 * Initialize must run first. It creates and initializes the device manager, the back-buffer target
 * (supplied by the subclass), the state providers and the resource loaders, queues the built-in
 * shaders, and builds the render context last. Draw does nothing until that context exists, and it
 * skips frames while the device manager reports that a restore is needed. The visitor, the light
 * list and the render list are cleared at the end of every frame, so no frame's data carries into
 * the next.
 */
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.GameEngine.Scenes;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Scenes.Partitioning;
using Torrarex.SharpDXEngine.Rendering.RenderLists;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.SharpDXEngine.Rendering.Text.Fonts;
using Torrarex.SharpDXEngine.Rendering.Textures;
using SharpDX;
using Torrarex.GameEngine.Maths;
using Color3 = Torrarex.GameEngine.Maths.Color3;
using Torrarex.SharpDXEngine.Rendering.RenderTargets;
using Torrarex.Win10.Core.Storage.Obsolete;
using Torrarex.Win10.Core.Utils;

namespace Torrarex.SharpDXEngine.Rendering.Core
{
   public abstract class RenderManager : DisposableComponent, IRenderManager
   {
      protected RenderContext _RenderContext;

      /// <summary>
      /// Holds the renderers queued for one target at a time. It is cleared after each target and
      /// again at the end of DrawInternal.
      /// </summary>
      private readonly RenderListEx _RenderList;
      private IRenderDeviceManager _renderDeviceManager;

      /// <summary>
      /// This visitor is also the lock object for Draw and DrawInternal. The Monitor lock is
      /// reentrant, so DrawInternal can take it again from inside Draw on the same thread without
      /// deadlocking.
      /// </summary>
      protected DefaultSceneGraphVisitor _DefaultSceneGraphVisitor;

      /// <summary>
      /// Initializes a new <see cref="RenderManager"/> instance.
      /// </summary>
      /// <param name="sorter">Render node sorter to use.</param>
      protected RenderManager(IRenderNodeSorter sorter)
      {
         _RenderList = new RenderListEx(sorter);
      }

      #region Properties
      /// <summary>
      /// Gets the back buffer render target.
      /// </summary>
      public IBackBufferRenderTarget Target { get; protected set; }

      /// <summary>
      /// Gets the device manager.
      /// </summary>
      public IRenderDeviceManager DevicesManager => _renderDeviceManager;

      /// <summary>
      /// Initialize always stores a RenderDeviceManager, so this cast succeeds afterwards. Before
      /// Initialize the field is null and the cast returns null.
      /// </summary>
      public RenderDeviceManager Devices => (RenderDeviceManager)_renderDeviceManager;

      /// <summary>
      /// Gets the render state container.
      /// </summary>
      public RenderStateManager RenderState { get; protected set; }

      /// <summary>
      /// Gets the render factories container.
      /// </summary>
      public RenderObjectProviders Providers { get; protected set; }

      /// <summary>
      /// Gets the active render context.
      /// </summary>
      public RenderContext Context
      {
         get { return _RenderContext; }
         protected set { _RenderContext = value; }
      }
      #endregion

      #region Initialize
      /// <summary>
      /// Order matters here. The device manager must be initialized before the render target and
      /// the providers, because the providers read Device3D in their constructor. The loaders are
      /// registered before the shader resources that name their loader types.
      /// </summary>
      public virtual void Initialize()
      {
         _DefaultSceneGraphVisitor = new DefaultSceneGraphVisitor();
         // ToDispose ties the device manager's lifetime to this component's disposal.
         _renderDeviceManager = ToDispose(new RenderDeviceManager());
         InitDevices();

         InitRenderTarget();
         Providers = ToDispose(new RenderObjectProviders(Devices));
         RenderState = new RenderStateManager(Providers);
         RegisterLoaders();

         // Shaders
         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\Colored_VS.fxo",
            typeof(VertexShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\LightedTextured_VertexLighting_VS.fxo",
            typeof(VertexShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\LightedTextured_PixelLighting_VS.fxo",
            typeof(VertexShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\TexturedColored_VS.fxo",
            typeof(VertexShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\Textured_VS.fxo",
            typeof(VertexShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\Textured_Inst_VS.fxo",
            typeof(VertexShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\FullScreenQuad_VS.fxo",
            typeof(VertexShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\Colored_PS.fxo",
            typeof(PixelShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\LightedTextured_VertexLighting_PS.fxo",
            typeof(PixelShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\LightedTextured_PixelLighting_PS.fxo",
            typeof(PixelShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\TexturedColored_PS.fxo",
            typeof(PixelShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\Textured_PS.fxo",
            typeof(PixelShaderResourceLoader), FileSource.Document);

         EngineManagers.Resources.CreateResource(
            "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\FullScreenQuad_PS.fxo",
            typeof(PixelShaderResourceLoader), FileSource.Document);

         // The context is assigned last. Draw tests _RenderContext for null, so it stays a no-op
         // until this point.
         _RenderContext = new RenderContext
         {
            Devices = Devices,
            State = RenderState
         };
         _RenderContext.Initialize();
         Context = _RenderContext;
      }

      protected abstract void InitRenderTarget();

      protected virtual void InitDevices()
      {
         Devices.Initialize();
      }
      #endregion

      #region Render
      public abstract void ChangeDrawingSurface(object drawingSurface);

      /// <summary>
      /// Writes straight into the active light collection, so the render context must already
      /// exist. Before Initialize this throws NullReferenceException.
      /// </summary>
      public void SetAmbientLight(Color3 ambientColor, float ambientPower)
      {
         _RenderContext.ActiveLightCollection.AmbientColor = ambientColor;
         _RenderContext.ActiveLightCollection.AmbientPower = ambientPower;
      }

      /// <summary>
      /// PrepareForEndDraw runs first to drop anything left from an earlier call. Cameras are then
      /// registered, the scene fills the visitor, and the requests are drawn. A skipped frame also
      /// skips scene.PostDraw.
      /// </summary>
      public void Draw(GameTime time, Scene scene)
      {
         if (_RenderContext == null || Devices.IsRestoreDeviceNeeded)
         {
            return;
         }

         // Holding the visitor's lock keeps two Draw calls from filling and clearing the shared
         // visitor at the same time.
         lock (_DefaultSceneGraphVisitor)
         {
            PrepareForEndDraw();
            PopulateCamerasToVisit(scene);
            PopulateScenePartitioning(time, scene);
            DrawInternal(_DefaultSceneGraphVisitor);

            scene.PostDraw(time);
         }
      }

      /// <summary>
      /// A back buffer cannot be mapped for CPU reads. It is therefore copied into a staging
      /// texture with CPU read access and no bind flags, and that copy is mapped instead. The
      /// result is tightly packed rows at 4 bytes per pixel, with the padding removed.
      /// </summary>
      public byte[] GetBackBufferImageData()
      {
         byte[] data = null;
         using (var backBuffer = SharpDX.Direct3D11.Resource.FromSwapChain<SharpDX.Direct3D11.Texture2D>(((SwapChainBackBufferTarget)((RenderManager)EngineManagers.RenderManager).Target).GetSwapChain(), 0))
         {
            var subdesc = backBuffer.Description;
            subdesc.CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Read;
            subdesc.Usage = SharpDX.Direct3D11.ResourceUsage.Staging;
            subdesc.OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None;
            subdesc.BindFlags = SharpDX.Direct3D11.BindFlags.None;

            using (var backBufferCopy = new SharpDX.Direct3D11.Texture2D(((RenderManager)EngineManagers.RenderManager).Devices.Device3D, subdesc))
            {
               ((RenderManager)EngineManagers.RenderManager).Context.Devices.Context3D.CopyResource(backBuffer, backBufferCopy);

               using (var surface = backBufferCopy.QueryInterface<SharpDX.DXGI.Surface>())
               {
                  DataStream stream;
                  DataRectangle map = surface.Map(SharpDX.DXGI.MapFlags.Read, out stream);

                  // Each mapped row is Pitch bytes long, which can exceed Width*4. For example, a
                  // width of 100 gives rowLen 400. With a Pitch of 512, each row reads 512 bytes,
                  // keeps the first 400 and discards 112, and 50 rows give 20000 bytes.
                  int height = (int)(stream.Length / map.Pitch);
                  data = new byte[surface.Description.Width * surface.Description.Height * 4];

                  int dataIndex = 0;
                  int rowLen = surface.Description.Width * 4;
                  for (int i = 0; i < height; i++)
                  {
                     for (int rowByte = 0; rowByte < map.Pitch; rowByte++)
                     {
                        if (rowByte < rowLen)
                           data[dataIndex++] = stream.Read<byte>();
                        else
                           stream.Read<byte>();
                     }
                  }
                  // The stream is released before the surface is unmapped, because it reads mapped
                  // memory.
                  stream.Dispose();
                  surface.Unmap();
               }
            }
         }

         return data;
      }

      /// <summary>
      /// This is the feature level recorded when the device manager created the Direct3D device.
      /// </summary>
      public SharpDX.Direct3D.FeatureLevel GetFeatureLevel()
      {
         return Devices.FeatureLevel3D;
      }

      /// <summary>
      /// Each draw request pairs a weakly referenced target with its visited nodes. Only targets
      /// marked Dirty are redrawn, and each one is marked clean afterwards.
      /// </summary>
      protected virtual void DrawInternal(IDefaultSceneGraphVisitor visitor)
      {
         lock (_DefaultSceneGraphVisitor)
         {
            // Walk each renderer in each visitor's draw requests, and render them.
            foreach (var visitorRenderTarget in _DefaultSceneGraphVisitor.GetDrawRequests())
            {
               IRenderTarget target;
               visitorRenderTarget.Target.TryGetTarget(out target);
               if (target.Dirty)
               {
                  PrepareDrawRequest(visitorRenderTarget.Requests, target);
                  // A dirty target with no visible nodes is still cleared and presented, so its
                  // old content does not stay on screen.
                  if (visitorRenderTarget.Requests.Count == 0)
                  {
                     if (SetupTarget(target))
                     {
                        _RenderContext.State.RenderTarget.Clear(Devices);
                        _RenderContext.State.RenderTarget.Present();
                        _RenderContext.State.RenderTarget = null;
                     }
                     target.Dirty = false;
                     continue;
                  }

                  // The render list is cleared after every target, whether or not setup succeeded,
                  // so one target's renderers never reach the next target.
                  if (SetupTarget(target))
                  {
                     _RenderContext.State.RenderTarget.Clear(Devices);
                     _RenderList.Draw(visitor, ShaderTechnique.Default, _RenderContext);
                     _RenderContext.State.RenderTarget.Present();
                  }
                  _RenderList.Clear();
                  target.Dirty = false;
               }
            }

            // After the loop, the state no longer points at any target. PrepareForEndDraw then
            // clears the lights and the visitor for the next frame.
            _RenderContext.State.RenderTarget = null;
            _RenderList.Clear();
            PrepareForEndDraw();
         }
      }

      /// <summary>
      /// Casts to the concrete RenderTarget type, so any other IRenderTarget implementation throws
      /// InvalidCastException. It returns false only when the target is null.
      /// </summary>
      private bool SetupTarget(IRenderTarget renderTarget)
      {
         _RenderContext.State.RenderTarget = (RenderTarget)renderTarget;

         return _RenderContext.State.RenderTarget != null;
      }

      /// <summary>
      /// A camera is visited only when its render target is enabled and it is attached to a node.
      /// Its ignored list goes to the visitor along with it.
      /// </summary>
      private void PopulateCamerasToVisit(Scene scene)
      {
         foreach (var cameraKeyPair in scene.GetCameras())
         {
            var camera = cameraKeyPair.Value;
            if (camera.RenderTarget.Enabled && camera.AttachedNode != null)
            {
               _DefaultSceneGraphVisitor.AddCameraToVisit(ref camera, camera.IgnoredList);
            }
         }
      }

      /// <summary>
      /// Resolves each weak node reference and skips nodes that were collected or have no renderer.
      /// The node's current layer is copied onto its renderer before queuing, and the entry's
      /// camera id is passed along.
      /// </summary>
      private void PrepareDrawRequest(System.Collections.Generic.List<RenderTargetVisitedNodeHolder> request, IRenderTarget target)
      {
         var nodeCount = request.Count;
         for (var nodeIndex = 0; nodeIndex < nodeCount; nodeIndex++)
         {
            ISceneNode node;
            request[nodeIndex].Node.TryGetTarget(out node);
            if (node != null && node.Renderer != null)
            {
               if (node.Renderer != null)
               {
                  node.Renderer.Layer = node.Layer;
               }

               _RenderList.Add(node.Renderer, node, request[nodeIndex].CameraId);
            }
         }
      }
      #endregion

      #region Draw Methods
      private void PrepareForEndDraw()
      {
         _RenderContext.ActiveLightCollection.SceneLights.Clear();
         _DefaultSceneGraphVisitor.Clear();
      }

      /// <summary>
      /// Must follow PopulateCamerasToVisit and come before DrawInternal. PreDraw fills the
      /// visitor, and only then are its ambient values and lights valid to copy into the context.
      /// </summary>
      private void PopulateScenePartitioning(GameTime time, Scene scene)
      {
         // Populate ScenePartition.
         scene.PreDraw(time, _DefaultSceneGraphVisitor);

         this.SetAmbientLight(_DefaultSceneGraphVisitor.AmbientLightColor, _DefaultSceneGraphVisitor.AmbientLightPower);
         PopulateLights();
      }

      private void PopulateLights()
      {
         foreach (var light in _DefaultSceneGraphVisitor.Lights)
         {
            _RenderContext.ActiveLightCollection.SceneLights.Add(light);
         }
      }
      #endregion

      #region Register Loaders
      /// <summary>
      /// Shader loaders are registered without extensions and are selected by type in Initialize.
      /// The other loaders are matched by file extension. Loaders that create GPU objects receive
      /// the device manager.
      /// </summary>
      private void RegisterLoaders()
      {
         // Shaders
         EngineManagers.Resources.AddResourceLoader(new PixelShaderResourceLoader(Devices));
         EngineManagers.Resources.AddResourceLoader(new VertexShaderResourceLoader(Devices));

         // Textures
         EngineManagers.Resources.AddResourceLoader(new TextureResourceLoader(Devices), ".png", ".jpeg", ".jpg", ".bmp", ".bin", ".dds", ".wdp", ".jxr");
         EngineManagers.Resources.AddResourceLoader(new TextureAtlasResourceLoader(), ".atlas");
         EngineManagers.Resources.AddResourceLoader(new PackedTextureAtlasResourceLoader(), ".cheetah");
         EngineManagers.Resources.AddResourceLoader(new TextureAutoAtlasResourceLoader(), ".autoatlas");

         // Fonts
         EngineManagers.Resources.AddResourceLoader(new FontResourceLoader(Devices), ".ttf", ".otf");

         // Models
         EngineManagers.Resources.AddResourceLoader(new Models.ModelResourceLoader(), ".staticmodel", ".obj");

         // Particle effects
         EngineManagers.Resources.AddResourceLoader(new GameEngine.Particles.Mercury.ParticleEffectResourceLoader());
      }
      #endregion
   }
}
