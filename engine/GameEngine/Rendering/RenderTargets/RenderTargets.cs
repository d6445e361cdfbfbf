/*
 * Declares render target kinds and the target contract cameras draw into, ordered by
 * RenderPriority.
 */
namespace Torrarex.GameEngine.Rendering.RenderTargets
{
    public enum RenderTargetTypes
    {
        SwapChainPanelBackBuffer = 0,
        /// <summary>
        /// An alias: BackBuffer and SwapChainPanelBackBuffer are the same value, 0.
        /// </summary>
        BackBuffer = SwapChainPanelBackBuffer,
        Texture2D = 1
    }

    public interface IRenderTarget
    {
        int Width { get; }
        int Height { get; }
        bool Enabled { get; }
        bool Dirty { get; set; }
        uint RenderPriority { get; set; }

        void Reset(IRenderDeviceManager devices);
    }

    public interface IBackBufferRenderTarget : IRenderTarget
    {
    }
}
