/*
 * Settings a render target is created with; back-buffer settings add a panel of generic type T.
 */
namespace Torrarex.GameEngine.Rendering.RenderTargets.Settings
{
    public interface IRenderTargetSettings
    {
        int Width { get; }
        int Height { get; }
        string ResourcePath { get; }
        int MipMapLevels { get; }
    }

    public interface IBackBufferRenderTargetSettings<T> : IRenderTargetSettings
    {
        T Panel { get; }
    }
}
