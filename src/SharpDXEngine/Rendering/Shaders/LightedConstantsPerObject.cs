/*
 * Per-object lighting constants are laid out for a 144-byte constant buffer, a multiple of 16
 * bytes.
 */
using System.Runtime.InteropServices;
using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    [StructLayout(LayoutKind.Explicit, Size = 144)]
    public struct LightedConstantsPerObject
    {
        // World Matrix
        [FieldOffset(0)]
        public Matrix World;

        [FieldOffset(64)]
        public Vector4 TextureWindow;

        /// <summary>
        /// Each single float sits beside a Vector3 (Alpha with DiffuseColor, Brightness with
        /// EmissiveColor, SpecularColor with SpecularPower) so each group fills one 16-byte row.
        /// </summary>
        [FieldOffset(80)]
        public float Alpha;

        [FieldOffset(84)]
        public Vector3 DiffuseColor;

        [FieldOffset(96)]
        public float Brightness;

        [FieldOffset(100)]
        public Vector3 EmissiveColor;

        [FieldOffset(112)]
        public Vector3 SpecularColor;

        [FieldOffset(124)]
        public float SpecularPower;

        /// <summary>
        /// AlphaThreshold ends at byte 132, and the size pads to 144.
        /// </summary>
        [FieldOffset(128)]
        public float AlphaThreshold;
    }

}
