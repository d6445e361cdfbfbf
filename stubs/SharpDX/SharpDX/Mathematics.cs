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

        public Color4(float value)
        {
            Red = Green = Blue = Alpha = value;
        }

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

        public override string ToString() => $"Alpha:{Alpha} Red:{Red} Green:{Green} Blue:{Blue}";
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Color3
    {
        public static readonly Color3 Black = new Color3(0f, 0f, 0f);
        public static readonly Color3 White = new Color3(1f, 1f, 1f);

        public float Red;
        public float Green;
        public float Blue;

        public Color3(float red, float green, float blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public static implicit operator Color4(Color value) => new Color4(value.R / 255f, value.G / 255f, value.B / 255f, value.A / 255f);

        public static implicit operator RawColor4(Color value) => (Color4)value;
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

        public static implicit operator Vector2(RawVector2 value) => new Vector2(value.X, value.Y);

        public override string ToString() => $"X:{X} Y:{Y}";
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
        private float _left;
        private float _top;
        private float _right;
        private float _bottom;

        public RectangleF(float x, float y, float width, float height)
        {
            _left = x;
            _top = y;
            _right = x + width;
            _bottom = y + height;
        }

        public float Left { get => _left; set => _left = value; }
        public float Top { get => _top; set => _top = value; }
        public float Right { get => _right; set => _right = value; }
        public float Bottom { get => _bottom; set => _bottom = value; }
        public float X { get => _left; set { _right = value + Width; _left = value; } }
        public float Y { get => _top; set { _bottom = value + Height; _top = value; } }
        public float Width { get => _right - _left; set => _right = _left + value; }
        public float Height { get => _bottom - _top; set => _bottom = _top + value; }

        public static implicit operator RawRectangleF(RectangleF value) => new RawRectangleF(value._left, value._top, value._right, value._bottom);

        public static implicit operator RectangleF(RawRectangleF value) => new RectangleF(value.Left, value.Top, value.Right - value.Left, value.Bottom - value.Top);

        public override string ToString() => $"X:{X} Y:{Y} Width:{Width} Height:{Height}";
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Rectangle
    {
        private int _left;
        private int _top;
        private int _right;
        private int _bottom;

        public Rectangle(int x, int y, int width, int height)
        {
            _left = x;
            _top = y;
            _right = x + width;
            _bottom = y + height;
        }

        public int Left { get => _left; set => _left = value; }
        public int Top { get => _top; set => _top = value; }
        public int Right { get => _right; set => _right = value; }
        public int Bottom { get => _bottom; set => _bottom = value; }
        public int Width { get => _right - _left; set => _right = _left + value; }
        public int Height { get => _bottom - _top; set => _bottom = _top + value; }

        public static implicit operator RawRectangle(Rectangle value) => new RawRectangle(value._left, value._top, value._right, value._bottom);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix3x2
    {
        public static readonly Matrix3x2 Identity = new Matrix3x2 { M11 = 1f, M22 = 1f };

        public float M11, M12;
        public float M21, M22;
        public float M31, M32;

        public static implicit operator RawMatrix3x2(Matrix3x2 value) => new RawMatrix3x2(value.M11, value.M12, value.M21, value.M22, value.M31, value.M32);

        public static implicit operator Matrix3x2(RawMatrix3x2 value) => new Matrix3x2 { M11 = value.M11, M12 = value.M12, M21 = value.M21, M22 = value.M22, M31 = value.M31, M32 = value.M32 };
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

        public override string ToString() => $"X:{X} Y:{Y} Width:{Width} Height:{Height} MinDepth:{MinDepth} MaxDepth:{MaxDepth}";
    }
}
