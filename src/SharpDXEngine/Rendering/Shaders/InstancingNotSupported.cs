using System.Runtime.InteropServices;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    /// <summary>
    /// Instanced constants of an effect without an instanced technique. 16 bytes, as NoConstants.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct InstancingNotSupported
    {
    }
}
