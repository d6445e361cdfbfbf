/*
 * Integer identifiers for two effect kinds: premultiplied and Gaussian blur.
 */
namespace Torrarex.SharpDXEngine.Gui.D2DRenderingSystem
{
    internal enum EffectsNames
    {
        Premultiplied = 0,
        GaussianBlur = 1
    }
}
