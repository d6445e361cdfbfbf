/*
 * Defines RGB and RGBA colour value types with float channels, nominally 0 to 1 as White shows.
 * Color3 compares exactly and converts to Vector3. Color4 converts to and from a 32-bit packed
 * integer holding one byte per channel, with red in the lowest byte.
 */
using System.Runtime.InteropServices;

namespace Torrarex.GameEngine.Maths
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Color3
    {
        public float Red;
        public float Green;
        public float Blue;

        public Color3(float red, float green, float blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public static readonly Color3 Black = new Color3(0f, 0f, 0f);
        public static readonly Color3 White = new Color3(1f, 1f, 1f);

        public Vector3 ToVector3()
        {
            return new Vector3(Red, Green, Blue);
        }

        public static bool operator ==(Color3 left, Color3 right)
        {
            // Float comparison with no tolerance, so channels that differ only by rounding error
            // make colours unequal, and a NaN channel never compares equal.
            return left.Red == right.Red && left.Green == right.Green && left.Blue == right.Blue;
        }

        public static bool operator !=(Color3 left, Color3 right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Color3 other && this == other;
        }

        public override int GetHashCode()
        {
            return (Red, Green, Blue).GetHashCode();
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Color4
    {
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;

        public Color4(float red, float green, float blue, float alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public Color4(float value) : this(value, value, value, value)
        {
        }

        // Packed as ToAbgr packs: red in the low byte, alpha in the high byte.
        public Color4(uint abgr)
            : this((abgr & 255) / 255f, ((abgr >> 8) & 255) / 255f, ((abgr >> 16) & 255) / 255f, ((abgr >> 24) & 255) / 255f)
        {
        }

        // A << 24 | B << 16 | G << 8 | R, channels clamped to 0..255.
        public int ToAbgr()
        {
            // The shifts run on uint and the result is cast to int, so any alpha of 128 or more
            // gives a negative int; opaque white packs to 0xFFFFFFFF, which is -1.
            return (int)((uint)ToByte(Alpha) << 24 | (uint)ToByte(Blue) << 16 | (uint)ToByte(Green) << 8 | ToByte(Red));
        }

        private static byte ToByte(float channel)
        {
            float value = channel * 255f;
            // Clamps first, then adds 0.5 so that truncation rounds to the nearest value: 0.5
            // gives 127.5 + 0.5 = 128, 1.2 clamps to 255 and -0.1 clamps to 0.
            return (byte)(value < 0f ? 0f : value > 255f ? 255f : value + 0.5f);
        }
    }
}
