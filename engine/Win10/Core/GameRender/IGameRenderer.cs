namespace Torrarex.Win10.Core.GameRender
{
    /// <summary>
    /// The host's drawing surface: RenderPanel is the XAML SwapChainPanel the swap chain is attached to.
    /// </summary>
    public interface IGameRenderer
    {
        object RenderPanel { get; }
    }
}
