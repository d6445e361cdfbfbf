/*
 * Per-object shader constants laid out byte for byte in 16-byte registers; 112 bytes is seven
 * registers, keeping the size a multiple of 16 as Direct3D 11 constant buffers require.
 */
using Torrarex.GameEngine.Maths;
using System.Runtime.InteropServices;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    /// <summary>
    /// Channel 2 [per object].
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 112)]
    public struct BasicConstantsPerObject
    {        
        [FieldOffset(0)]
        public Matrix World;

        [FieldOffset(64)]
        public Vector4 TextureWindow;

        [FieldOffset(80)]
        public Vector3 Color;

        /// <summary>
        /// Alpha fills the last four bytes of Color's register.
        /// </summary>
        [FieldOffset(92)]
        public float Alpha;

        [FieldOffset(96)]
        public float Brightness;

        [FieldOffset(100)]
        public float Depth;

        [FieldOffset(104)]
        public float AlphaThreshold;        
    }
}
