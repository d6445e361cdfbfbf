/*
 * Maps a resource type string to the loader type that reads it, covering vertex and pixel shaders.
 */
using System;

namespace Torrarex.SharpDXEngine.Resources
{
    public class SharpDXResoucePackHandlers
    {
        public static bool ResourceLoadingHandler(string resourceType, ref object loadingOptions, ref Type loaderType)
        {            
            // Both outputs are cleared first, so an unmatched type returns false with a null
            // loader and null options.
            loadingOptions = null;
            loaderType = null;
            switch(resourceType)
            {
                case "VERTEXSHADER":
                    loaderType = typeof(Rendering.Shaders.VertexShaderResourceLoader);
                    return true;

                case "PIXELSHADER":
                    loaderType = typeof(Rendering.Shaders.PixelShaderResourceLoader);
                    return true;
            }

            return false;
        }
    }
}
