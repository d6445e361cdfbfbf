using Torrarex.GameEngine.Rendering.RenderTargets.Settings;

namespace Torrarex.SharpDXEngine.Rendering.RenderTargets
{
    /// <summary>
    /// Settings of a back buffer drawn into a panel; its size is the panel's, so Width/Height stay 0.
    /// </summary>
    public class BackBufferRenderTargetSettings<T> : RenderTargetSettings, IBackBufferRenderTargetSettings<T> where T : class
    {
        /// <summary>
        /// Panel the back buffer presents into. It is fixed at construction.
        /// </summary>
        public T Panel { get; }

        public BackBufferRenderTargetSettings(T panel) : base(0, 0, string.Empty, 1)
        {
            Panel = panel;
        }
    }
}
