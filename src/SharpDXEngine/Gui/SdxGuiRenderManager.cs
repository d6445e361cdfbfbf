/*
 * Registers one GUI rendering system for the configured type during Initialize, then on each Draw
 * hands the controls to that system only while its GUI graph is flagged dirty. Initialize casts
 * the render manager to RenderManager to reach its context, and Draw depends on a system having
 * been registered there first.
 */
using System.Collections.Generic;
using Torrarex.GameEngine.Gui.Controls;
using Torrarex.GameEngine.Gui.Render;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes;
using Torrarex.SharpDXEngine.Gui.D2DRenderingSystem;
using Torrarex.SharpDXEngine.Gui.D3DRenderingSystem;
using Torrarex.SharpDXEngine.Rendering.Core;

namespace Torrarex.SharpDXEngine.Gui
{
  public class SdxGuiRenderManager : GuiRenderManager
  {

    #region public functions

    public SdxGuiRenderManager(GuiRenderingSystemTypes renderingSystemType) : base(renderingSystemType)
    {
    }

    #endregion

    #region public function

    public override void Initialize(Scene scene, IRenderManager renderManager)
    {
      // There is no default case, so any other type registers nothing, yet base.Initialize still
      // runs.
      switch (RenderingSystemType)
      {
	case GuiRenderingSystemTypes.Direct2D:
	  RegisterRenderingSystem(new Sdx2DGuiRenderingSystem(((RenderManager)renderManager).Context, scene));
	  break;

	case GuiRenderingSystemTypes.Direct3D:
	  RegisterRenderingSystem(new Sdx3DGuiRenderingSystem(((RenderManager)renderManager).Context, scene));
	  break;
      }
      base.Initialize(scene, renderManager);
    }

    #endregion

    #region Public functions

    public override void Draw(List<IControl> controls)
    {
      IGuiRenderingSystem currentRenderingSystem = GetRenderingSystem(RenderingSystemType);

      // When the graph is not dirty, nothing is redrawn and the previous output is left in place.
      if (currentRenderingSystem.GuiGraphDirty)
      {
	currentRenderingSystem.Draw(controls);
      }
    }

    #endregion

  }
}
