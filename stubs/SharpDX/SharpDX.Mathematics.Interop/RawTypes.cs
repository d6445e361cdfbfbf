// Stand-in for SharpDX 4 (not the real library): SharpDX.Mathematics.Interop raw structs.
using System.Runtime.InteropServices;

namespace SharpDX.Mathematics.Interop
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct RawBool
    {
        private int _value;

        public static implicit operator bool(RawBool value) => value._value != 0;

        public static implicit operator RawBool(bool value) => new RawBool { _value = value ? 1 : 0 };
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RawColor4
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public RawColor4(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RawVector2
    {
        public float X;
        public float Y;

        public RawVector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RawRectangleF
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        public RawRectangleF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RawMatrix3x2
    {
        public float M11, M12;
        public float M21, M22;
        public float M31, M32;

        public RawMatrix3x2(float m11, float m12, float m21, float m22, float m31, float m32)
        {
            M11 = m11;
            M12 = m12;
            M21 = m21;
            M22 = m22;
            M31 = m31;
            M32 = m32;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RawViewportF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;
        public float MinDepth;
        public float MaxDepth;
    }
}
