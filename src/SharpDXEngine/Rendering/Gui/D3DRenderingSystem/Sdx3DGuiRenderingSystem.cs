/*
 * Renders GUI controls into an off-screen texture target that is shown in the scene through a
 * sprite node on a layer just below int.MaxValue. The constructor registers image, rectangle and
 * text renderers and subscribes to display resizes. Initialize and each resize rebuild the target,
 * a pixel-space orthographic projection, the sprite node and the GUI root size. Draw binds the
 * target, dispatches each control's render requests to the renderer registered for their type,
 * presents, and clears GuiGraphDirty only after several draws in a row.
 */
using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Scenes;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Gui.Controls;
using Torrarex.GameEngine.Gui.Render;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.RenderTargets;

namespace Torrarex.SharpDXEngine.Gui.D3DRenderingSystem
{
  public class Sdx3DGuiRenderingSystem : GuiRenderingSystem
  {

    #region Variables

    // Gui content and all gui parts are rendered here
    private Texture2DRenderTarget _target;

    private readonly RenderContext _context;

    private SpriteNode _uiNode;

    /// <summary>
    /// Held weakly so this system does not keep the scene alive; if it has been collected, the
    /// sprite node is simply not added.
    /// </summary>
    private readonly WeakReference<Scene> _sceneWeakReference;

    private Matrix _projection;

    private Matrix _view;

    /// <summary>
    /// The counter is compared with a strict greater-than, so with a delay of 2 the flag is cleared
    /// on the third Draw (counts 1, 2, then 3 &gt; 2).
    /// </summary>
    private const int DirtyFramesDelay = 2;

    private int _currentRenderingFrame;

    #endregion

    #region Public functions

    public Sdx3DGuiRenderingSystem(RenderContext context, Scene scene) : base(GuiRenderingSystemTypes.Direct3D)
    {
      _context = context;
      EngineManagers.Display.SizeChanged += DisplayOnSizeChanged;
      RegisterGuiRenderer(new Sdx3DImageRenderer(context));
      RegisterGuiRenderer(new Sdx3DRectangleRenderer(context));
      RegisterGuiRenderer(new Sdx3DTextRenderer(context));
      _sceneWeakReference = new WeakReference<Scene>(scene);
    }

    #endregion

    #region Public functions

    public override void Draw(List<IControl> controls)
    {
      //set pixel shader resource to null to avoid warnings (D3D warning DEVICE_PSSETSHADERRESOURCES_HAZARD #81)
      _context.Devices.Context3D.PixelShader.SetShaderResource(0, null);

      // The target is placed in the shared render state so the renderers draw into it, and it is
      // set back to null after Present.
      _context.State.RenderTarget = _target;
      _context.State.RenderTarget.Clear(_context.Devices, true, true, false);

      if (controls.Count > 0)
      {
	// The view is identity, so the product is the pixel projection; it is transposed before being
	// used as a shader constant.
	_context.ConstantsPerFrame2D.ViewProjection = _view * _projection;
	_context.ConstantsPerFrame2D.ViewProjection.Transpose();
	_context.ConstantsPerFrame2D.CameraPosition = Vector3.Zero;
      }

      int countControls = controls.Count;

      for (int i = 0; i < countControls; i++)
      {
	List<IRenderRequest> renderRequests = controls[i].GetRenderRequests();

	int countRequests = renderRequests.Count;

	for (int j = 0; j < countRequests; j++)
	{
		IGuiRenderer renderer = GetRenderer(renderRequests[j].Type);

		if (renderer == null)
		{
		  // Only image, rectangle and text renderers are registered in this class, so any other
		  // request type ends the whole Draw with this exception.
		  throw new ArgumentException($"Unable to execute render request renderer with type {renderRequests[j].Type} not found");
		}

		// Every request is drawn at depth 0, so ordering comes from the request order alone.
		renderer.Draw(renderRequests[j], 0f);
	}
      }

      _context.State.RenderTarget.Present();

      _context.State.RenderTarget = null;

      _currentRenderingFrame++;

      if (_currentRenderingFrame > DirtyFramesDelay)
      {
	GuiGraphDirty = false;
	_currentRenderingFrame = 0;
      }
    }

    public override void Initialize(Scene scene)
    {
      CreateWindowSizeDependentResources(EngineManagers.Display.Width, EngineManagers.Display.Height);
    }

    #endregion

    #region Protected functions

    /// <summary>
    /// Unsubscribing stops the display event from keeping this instance reachable after disposal.
    /// </summary>
    protected override void DisposeManagedResources()
    {
      EngineManagers.Display.SizeChanged -= DisplayOnSizeChanged;

      if (_target != null)
      {
	_target.Dispose();
	_target = null;
      }

      _uiNode?.Parent?.RemoveChild(_uiNode);
      _uiNode = null;

      base.DisposeManagedResources();
    }

    public override void ClearCache()
    {
      // Each GetRenderer result is used without a null check; these three types are the ones
      // registered in the constructor.
      GetRenderer(RendererTypes.ImageRenderer).ClearCache();
      GetRenderer(RendererTypes.RectangleRenderer).ClearCache();
      GetRenderer(RendererTypes.TextImageRenderer).ClearCache();

      EngineManagers.GarbageCollect();
    }

    #endregion

    #region internal functions

    private void DisplayOnSizeChanged(object sender, EventArgs e)
    {
      CreateWindowSizeDependentResources(EngineManagers.Display.Width, EngineManagers.Display.Height);
    }

    /// <summary>
    /// The first call builds everything fresh. Later calls release the old target's resource,
    /// dispose it and rebuild with forceRecreate so the old sprite node leaves the scene.
    /// UpdateTarget must come first because UpdateGuiRt returns early without a target and reads
    /// its ResourcePath.
    /// </summary>
    private void CreateWindowSizeDependentResources(int width, int height)
    {
      if (_target == null)
      {
	UpdateTarget(width, height);
	UpdateGuiRt(width, height);

        EngineManagers.Gui.GuiRoot.Width = width;
        EngineManagers.Gui.GuiRoot.Height = height;
        return;
      }

      EngineManagers.Resources.ReleaseResource(_target.ResourcePath);

      _target.Dispose();
      _target = null;

      UpdateTarget(width, height);
      UpdateGuiRt(width, height, true);

      EngineManagers.Gui.GuiRoot.Width = width;
      EngineManagers.Gui.GuiRoot.Height = height;
    }

    private void UpdateGuiRt(int width, int height, bool forceRecreate = false)
    {
      if (_target == null)
      {
	return;
      }

      if (forceRecreate)
      {
	// forceRecreate is only passed after an earlier call has built _uiNode.
	_uiNode.Parent?.RemoveChild(_uiNode);
	_uiNode = null;
      }

      // Placed at half the display size, so 1920 by 1080 gives (960, 540).
      _uiNode = new SpriteNode(_target.ResourcePath)
      {
        Layer = int.MaxValue - 1,
        TextureAlphaEnabled = true,
        X = width * 0.5f,
	Y = height * 0.5f,
	InputEnabled = false
      };

      if(_sceneWeakReference.TryGetTarget(out Scene scene))
      {
	scene.Root.AddChild(_uiNode);
      }
    }

    private void UpdateTarget(int width, int height)
    {
      _view = Matrix.Identity;

      // Left 0, right width, bottom height, top 0 make y grow downward, so pixel (0, 0) maps to
      // the top-left corner of clip space.
      Matrix.OrthoOffCenterLH(0f, width, height, 0f, 0f, 1f, out _projection);

      // A clear color of all zeros leaves undrawn pixels fully transparent, letting the scene show
      // through the alpha-enabled sprite.
      _target = new Texture2DRenderTarget(width, height, "", 1) { ClearColor = new Color4(0x00000000u) };
      _target.Initialize(_context.Devices);

      ClearRenderTarget();
    }

    /// <summary>
    /// Does nothing when there is no target or context yet.
    /// </summary>
    public override void ClearRenderTarget()
    {
      if (_target == null || _context == null)
      {
	return;
      }
      _target.Clear(_context.Devices);
    }

    #endregion
  }
}
