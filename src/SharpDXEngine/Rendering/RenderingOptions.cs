/*
 * A global rendering switch that stays false until something sets it.
 */
namespace Torrarex.SharpDXEngine.Rendering
{
    public static class RenderingOptions
    {       
        public static bool ForceDiscardOnDynamicGeometryUpdates;
    }
}
