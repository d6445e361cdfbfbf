/*
 * Fixed float arrays give 2048 slots per field: 16 floats each for World and 4 each for the
 * others, laid end to end to fill the declared size.
 */
using System.Runtime.InteropServices;
using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    [StructLayout(LayoutKind.Explicit, Size = 16384 * 14)]
    public unsafe struct InstancedConstantsPerObject
    {
        // World Matrix
        [FieldOffset(16384 * 0)]
        public fixed float World[16384 * 2];

        /// <summary>
        /// World ends at 16384 * 8 bytes (32768 floats × 4), so each later offset begins where the
        /// previous array ends.
        /// </summary>
        [FieldOffset(16384 * 8)]
        public fixed float TextureWindow[16384 / 2];

        [FieldOffset(16384 * 10)]
        public fixed float ColorAlpha[16384 / 2];

        [FieldOffset(16384 * 12)]
        public fixed float BrightnessDepthAlphaThreshold[16384 / 2];
    }

}
