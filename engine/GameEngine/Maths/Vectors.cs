/*
 * Defines float vector structs with two, three and four components, all with a sequential layout.
 * Vector3 carries the arithmetic that Matrix and the emitters use: length, normalising, dot and
 * cross products, scaling, and transforming points and directions through a Matrix. Vector4 is
 * what Matrix returns for its columns, and its components can be read by index.
 */
using System;
using System.Runtime.InteropServices;

namespace Torrarex.GameEngine.Maths
{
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

        public static readonly Vector2 Zero = new Vector2(0f, 0f);
        public static readonly Vector2 One = new Vector2(1f, 1f);
        public static readonly Vector2 UnitX = new Vector2(1f, 0f);
        public static readonly Vector2 UnitY = new Vector2(0f, 1f);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(float value) : this(value, value, value)
        {
        }

        public Vector3(Vector2 xy, float z) : this(xy.X, xy.Y, z)
        {
        }

        public static readonly Vector3 Zero = new Vector3(0f);
        public static readonly Vector3 One = new Vector3(1f);
        public static readonly Vector3 UnitX = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 UnitZ = new Vector3(0f, 0f, 1f);

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        public void Normalize()
        {
            // A vector of length 1e-6 or less is left unchanged rather than divided by a near-zero
            // length, so Zero stays Zero instead of turning into NaN.
            float length = Length();
            if (length > 1e-6f)
            {
                float inv = 1f / length;
                X *= inv;
                Y *= inv;
                Z *= inv;
            }
        }

        public static Vector3 Normalize(Vector3 value)
        {
            // value is a by-value struct parameter, so the instance Normalize changes only this
            // local copy and the caller's vector keeps its length.
            value.Normalize();
            return value;
        }

        public static float Dot(Vector3 left, Vector3 right)
        {
            return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
        }

        public static void Cross(ref Vector3 left, ref Vector3 right, out Vector3 result)
        {
            // Example: UnitX crossed with UnitY gives (0*0 - 0*1, 0*0 - 1*0, 1*1 - 0*0) = UnitZ;
            // swapping the operands negates the result.
            result = new Vector3(
                left.Y * right.Z - left.Z * right.Y,
                left.Z * right.X - left.X * right.Z,
                left.X * right.Y - left.Y * right.X);
        }

        public static Vector3 Cross(Vector3 left, Vector3 right)
        {
            // The by-value overload forwards to the ref version, so both overloads share one
            // formula.
            Cross(ref left, ref right, out Vector3 result);
            return result;
        }

        public static void Multiply(ref Vector3 value, float scale, out Vector3 result)
        {
            result = new Vector3(value.X * scale, value.Y * scale, value.Z * scale);
        }

        public static Vector3 Multiply(Vector3 value, float scale)
        {
            return value * scale;
        }

        // Row vector (x, y, z, 1) times the matrix, divided by w.
        public static void TransformCoordinate(ref Vector3 coordinate, ref Matrix transform, out Vector3 result)
        {
            // Each output is the point dotted with a column plus the fourth-row entry, because the
            // point's implied w is 1.
            float x = coordinate.X * transform.M11 + coordinate.Y * transform.M21 + coordinate.Z * transform.M31 + transform.M41;
            float y = coordinate.X * transform.M12 + coordinate.Y * transform.M22 + coordinate.Z * transform.M32 + transform.M42;
            float z = coordinate.X * transform.M13 + coordinate.Y * transform.M23 + coordinate.Z * transform.M33 + transform.M43;
            float w = coordinate.X * transform.M14 + coordinate.Y * transform.M24 + coordinate.Z * transform.M34 + transform.M44;
            // For affine matrices w is 1 and the divide changes nothing. With PerspectiveFovLH, w
            // is the view-space z, so this is the perspective divide, and w = 0 gives infinite or
            // NaN components.
            float inv = 1f / w;
            result = new Vector3(x * inv, y * inv, z * inv);
        }

        public static Vector3 TransformCoordinate(Vector3 coordinate, Matrix transform)
        {
            TransformCoordinate(ref coordinate, ref transform, out Vector3 result);
            return result;
        }

        // Row vector (x, y, z, 0) times the matrix: ignores the translation.
        public static Vector3 TransformNormal(Vector3 normal, Matrix transform)
        {
            // The result is not renormalised, so any scale in the matrix changes its length.
            return new Vector3(
                normal.X * transform.M11 + normal.Y * transform.M21 + normal.Z * transform.M31,
                normal.X * transform.M12 + normal.Y * transform.M22 + normal.Z * transform.M32,
                normal.X * transform.M13 + normal.Y * transform.M23 + normal.Z * transform.M33);
        }

        public static Vector3 operator +(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Vector3 operator -(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public static Vector3 operator -(Vector3 value)
        {
            return new Vector3(-value.X, -value.Y, -value.Z);
        }

        public static Vector3 operator *(Vector3 value, float scale)
        {
            return new Vector3(value.X * scale, value.Y * scale, value.Z * scale);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Vector4(Vector3 xyz, float w) : this(xyz.X, xyz.Y, xyz.Z, w)
        {
        }

        public float this[int index]
        {
            get
            {
                // The indexer is read-only: 0 to 3 select X through W, and any other index throws.
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    case 3: return W;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
        }
    }
}
