/*
 * Holds a render target's size, resource path and mip level count, all fixed at construction:
 * every property is get-only and set once by the constructor.
 */
using Torrarex.GameEngine.Rendering.RenderTargets.Settings;

namespace Torrarex.SharpDXEngine.Rendering.RenderTargets
{
    public class RenderTargetSettings : IRenderTargetSettings
    {
        public int Width { get; }

        public int Height { get; }

        public string ResourcePath { get; }

        public int MipMapLevels { get; }

        public RenderTargetSettings(int width, int height, string resourcePath, int mipMapLevels)
        {
            Width = width;
            Height = height;
            ResourcePath = resourcePath;
            MipMapLevels = mipMapLevels;
        }
    }
}
