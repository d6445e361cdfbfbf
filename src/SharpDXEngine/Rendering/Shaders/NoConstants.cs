using System.Runtime.InteropServices;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    /// <summary>
    /// Per-object constants of an effect that has none. 16 bytes, the smallest constant buffer DynamicConstantBuffer creates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct NoConstants
    {
    }
}
