using SharpDX.Direct3D11;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{     
    internal interface IDynamicConstantBuffer
    {
        /// <summary>
        /// Only a getter is exposed, so callers can bind Buffer but not replace it.
        /// </summary>
        Buffer Buffer
        {
            get;          
        }

        void UpdateValue();
    }
}
