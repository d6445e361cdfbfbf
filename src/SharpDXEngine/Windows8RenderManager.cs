using static Torrarex.GameEngine.Core.EngineManagers;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.GameEngine.Rendering.RenderTargets.Settings;
using Torrarex.SharpDXEngine.Rendering.RenderTargets;
using Torrarex.Win10.Core.GameRender;

namespace Torrarex.SharpDXEngine.Rendering.Core
{
  public class Windows8RenderManager : RenderManager
  {
    private IGameRenderer _gameRenderer;

    public Windows8RenderManager(IGameRenderer panel) : base(new RenderLists.RenderListSorterEx())
    {
      _gameRenderer = panel;
    }

    public Windows8RenderManager(IGameRenderer panel, RenderLists.IRenderNodeSorter sorter) : base(sorter)
    {
      _gameRenderer = panel;
    }

    protected override void InitRenderTarget()
    {
      IBackBufferRenderTargetSettings<IGameRenderer> settings = ImplementationFactory.NewBackBufferTargetSettings(_gameRenderer);
      Target = ImplementationFactory.NewRenderTarget<RenderDeviceManager>(RenderTargetTypes.BackBuffer, settings, Devices) as IBackBufferRenderTarget;
      Target.RenderPriority = uint.MaxValue;
    }

    /// <summary>
    /// Changes the DirectX Panel BackBufferTarget.
    /// </summary>
    /// <param name="directXPanel">Dx panel to use as target.</param>
    public override void ChangeDrawingSurface(object directXPanel)
    {
      _gameRenderer = directXPanel as IGameRenderer;

      SwapChainPanelBackBufferTarget backBufferTarget = Target as SwapChainPanelBackBufferTarget;

      // Target can be null when it is not yet initialized. It's ok, the stored panel is used
      // when the target gets created inside InitRenderTarget.
      if (backBufferTarget != null)
      {
	backBufferTarget.ChangeRenderPanel(_gameRenderer);
      }
    }

    protected override void DisposeInternal()
    {
      if (_gameRenderer != null)
      {
	ChangeDrawingSurface(null);
	_gameRenderer = null;
      }
      base.DisposeInternal();
    }
  }
}
