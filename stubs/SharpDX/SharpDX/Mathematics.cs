// Stand-in for SharpDX 4 (not the real library): SharpDX.Mathematics value types, called members only.
using System.Runtime.InteropServices;
using SharpDX.Mathematics.Interop;

namespace SharpDX
{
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

        /// <summary>Packed ABGR: red in the low byte, alpha in the high byte.</summary>
        public Color4(uint rgba)
        {
            Alpha = ((rgba >> 24) & 255) / 255.0f;
            Blue = ((rgba >> 16) & 255) / 255.0f;
            Green = ((rgba >> 8) & 255) / 255.0f;
            Red = (rgba & 255) / 255.0f;
        }

        public Color4(int rgba) : this(unchecked((uint)rgba))
        {
        }

        public static implicit operator RawColor4(Color4 value) => new RawColor4(value.Red, value.Green, value.Blue, value.Alpha);

        public static implicit operator Color4(RawColor4 value) => new Color4(value.R, value.G, value.B, value.A);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator RawVector2(Vector2 value) => new RawVector2(value.X, value.Y);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Size2F
    {
        public float Width;
        public float Height;

        public Size2F(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RectangleF
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        public RectangleF(float x, float y, float width, float height)
        {
            Left = x;
            Top = y;
            Right = x + width;
            Bottom = y + height;
        }

        public float Width { get => Right - Left; set => Right = Left + value; }
        public float Height { get => Bottom - Top; set => Bottom = Top + value; }

        public static implicit operator RawRectangleF(RectangleF value) => new RawRectangleF(value.Left, value.Top, value.Right, value.Bottom);
    }

    /// <summary>
    /// Rectangle has no members in this stub, unlike SharpDX, whose Rectangle holds integer Left,
    /// Top, Right and Bottom fields.
    /// </summary>
    public struct Rectangle
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix3x2
    {
        public static readonly Matrix3x2 Identity = new Matrix3x2 { M11 = 1f, M22 = 1f };

        public float M11, M12;
        public float M21, M22;
        public float M31, M32;

        public static implicit operator RawMatrix3x2(Matrix3x2 value) => new RawMatrix3x2(value.M11, value.M12, value.M21, value.M22, value.M31, value.M32);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public float MinDepth;
        public float MaxDepth;

        public Viewport(int x, int y, int width, int height) : this(x, y, width, height, 0f, 1f)
        {
        }

        public Viewport(int x, int y, int width, int height, float minDepth, float maxDepth)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            MinDepth = minDepth;
            MaxDepth = maxDepth;
        }

        public static implicit operator RawViewportF(Viewport value) => new RawViewportF
        {
            X = value.X, Y = value.Y, Width = value.Width, Height = value.Height, MinDepth = value.MinDepth, MaxDepth = value.MaxDepth
        };
    }
}
