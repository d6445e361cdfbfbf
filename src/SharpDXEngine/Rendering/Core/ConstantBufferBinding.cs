/*
 * Values are bit flags, so All is 3, meaning both shader stages.
 */
namespace Torrarex.SharpDXEngine.Rendering.Core
{
    public enum ConstantBufferBinding
    {
        None = 0,
        PixelShader = 1,
        VertexShader = 2,
        All = PixelShader | VertexShader
    }
}
