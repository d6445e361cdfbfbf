/*
 * Per-frame shader constants: the matrix fills bytes 0–63, then camera position, padded to 80
 * bytes, five 16-byte registers.
 */
using Torrarex.GameEngine.Maths;
using System.Runtime.InteropServices;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    /// <summary>
    /// Channel 1 [per frame].
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 80)]
    public struct ConstantsPerFrame
    {
        [FieldOffset(0)]
        public Matrix ViewProjection;
         
        [FieldOffset(64)]
        public Vector3 CameraPosition;
    }
}
