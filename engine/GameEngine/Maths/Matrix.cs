/*
 * Provides a 4x4 float matrix and a quaternion for building 3D transforms and taking them apart.
 * Builders such as Scaling, RotationQuaternion and Translation each return one transform, and the
 * * operator chains them with the left operand applied first, so Scaling * Rotation * Translation
 * scales, then rotates, then moves. Quaternion turns yaw, pitch and roll into a rotation and
 * recovers a rotation from a matrix, which Decompose relies on. The projection and billboard
 * builders produce camera matrices and sprite-facing matrices.
 */
using System;
using System.Runtime.InteropServices;

namespace Torrarex.GameEngine.Maths
{
    // Row-major, row vectors (v * M), translation in M41..M43, left-handed (SharpDX conventions).
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static readonly Matrix Identity = new Matrix { M11 = 1f, M22 = 1f, M33 = 1f, M44 = 1f };

        /// <summary>
        /// A column takes one entry from every row, so the dot product of (x, y, z, 1) with Column1
        /// is the transformed x of that point.
        /// </summary>
        public Vector4 Column1 => new Vector4(M11, M21, M31, M41);
        public Vector4 Column2 => new Vector4(M12, M22, M32, M42);
        public Vector4 Column3 => new Vector4(M13, M23, M33, M43);

        // Row-major: 0 = M11, 1 = M12, ... 15 = M44.
        public unsafe float this[int index]
        {
            get
            {
                if (index < 0 || index > 15)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                // Pins the struct and reads the fields as a flat array that starts at M11. The
                // sequential layout keeps the sixteen floats contiguous in row order, and the
                // range check above keeps the read inside the struct.
                fixed (float* m = &M11)
                {
                    return m[index];
                }
            }
        }

        public void Transpose()
        {
            this = Transpose(this);
        }

        public static Matrix Transpose(Matrix m)
        {
            return new Matrix
            {
                M11 = m.M11, M12 = m.M21, M13 = m.M31, M14 = m.M41,
                M21 = m.M12, M22 = m.M22, M23 = m.M32, M24 = m.M42,
                M31 = m.M13, M32 = m.M23, M33 = m.M33, M34 = m.M43,
                M41 = m.M14, M42 = m.M24, M43 = m.M34, M44 = m.M44
            };
        }

        public static Matrix Multiply(Matrix a, Matrix b)
        {
            // Each entry is row i of a dotted with column j of b. A point transformed by the
            // result matches one transformed by a and then by b, so swapping the operands changes
            // the result.
            return new Matrix
            {
                M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41,
                M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
                M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43,
                M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
                M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41,
                M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
                M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43,
                M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
                M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41,
                M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
                M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43,
                M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
                M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41,
                M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
                M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43,
                M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44
            };
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return Multiply(a, b);
        }

        public static bool operator ==(Matrix a, Matrix b)
        {
            return a.M11 == b.M11 && a.M12 == b.M12 && a.M13 == b.M13 && a.M14 == b.M14
                && a.M21 == b.M21 && a.M22 == b.M22 && a.M23 == b.M23 && a.M24 == b.M24
                && a.M31 == b.M31 && a.M32 == b.M32 && a.M33 == b.M33 && a.M34 == b.M34
                && a.M41 == b.M41 && a.M42 == b.M42 && a.M43 == b.M43 && a.M44 == b.M44;
        }

        public static bool operator !=(Matrix a, Matrix b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix other && this == other;
        }

        public override int GetHashCode()
        {
            // HashCode.Combine accepts at most eight values, so the sixteen fields are hashed in
            // two halves and the two hashes are then combined.
            return HashCode.Combine(HashCode.Combine(M11, M12, M13, M14, M21, M22, M23, M24),
                HashCode.Combine(M31, M32, M33, M34, M41, M42, M43, M44));
        }

        public static Matrix Invert(Matrix m)
        {
            // b0..b5 are 2x2 determinants taken from rows 3 and 4, and d11..d14 build the row-1
            // cofactors from them, so det is a Laplace expansion along the first row.
            float b0 = m.M31 * m.M42 - m.M32 * m.M41;
            float b1 = m.M31 * m.M43 - m.M33 * m.M41;
            float b2 = m.M34 * m.M41 - m.M31 * m.M44;
            float b3 = m.M32 * m.M43 - m.M33 * m.M42;
            float b4 = m.M34 * m.M42 - m.M32 * m.M44;
            float b5 = m.M33 * m.M44 - m.M34 * m.M43;

            float d11 = m.M22 * b5 + m.M23 * b4 + m.M24 * b3;
            float d12 = m.M21 * b5 + m.M23 * b2 + m.M24 * b1;
            float d13 = m.M21 * -b4 + m.M22 * b2 + m.M24 * b0;
            float d14 = m.M21 * b3 + m.M22 * -b1 + m.M23 * b0;

            float det = m.M11 * d11 - m.M12 * d12 + m.M13 * d13 - m.M14 * d14;
            // Below this threshold the matrix is treated as singular, and the all-zero default
            // matrix is returned rather than Identity or an exception.
            if (Math.Abs(det) < 1e-12f)
            {
                return new Matrix();
            }

            det = 1f / det;

            // a0..a5 are the matching 2x2 determinants of rows 1 and 2; together with b0..b5 they
            // give every remaining cofactor without forming a fresh 3x3 minor.
            float a0 = m.M11 * m.M22 - m.M12 * m.M21;
            float a1 = m.M11 * m.M23 - m.M13 * m.M21;
            float a2 = m.M14 * m.M21 - m.M11 * m.M24;
            float a3 = m.M12 * m.M23 - m.M13 * m.M22;
            float a4 = m.M14 * m.M22 - m.M12 * m.M24;
            float a5 = m.M13 * m.M24 - m.M14 * m.M23;

            float d21 = m.M12 * b5 + m.M13 * b4 + m.M14 * b3;
            float d22 = m.M11 * b5 + m.M13 * b2 + m.M14 * b1;
            float d23 = m.M11 * -b4 + m.M12 * b2 + m.M14 * b0;
            float d24 = m.M11 * b3 + m.M12 * -b1 + m.M13 * b0;

            float d31 = m.M42 * a5 + m.M43 * a4 + m.M44 * a3;
            float d32 = m.M41 * a5 + m.M43 * a2 + m.M44 * a1;
            float d33 = m.M41 * -a4 + m.M42 * a2 + m.M44 * a0;
            float d34 = m.M41 * a3 + m.M42 * -a1 + m.M43 * a0;

            float d41 = m.M32 * a5 + m.M33 * a4 + m.M34 * a3;
            float d42 = m.M31 * a5 + m.M33 * a2 + m.M34 * a1;
            float d43 = m.M31 * -a4 + m.M32 * a2 + m.M34 * a0;
            float d44 = m.M31 * a3 + m.M32 * -a1 + m.M33 * a0;

            // The transposed, sign-alternated cofactors times 1/det. Example: for Translation(1,
            // 2, 3), det is 1, d14 = 1, d24 = -2 and d34 = 3, which gives M41..M43 = -1, -2, -3,
            // the opposite translation.
            return new Matrix
            {
                M11 = d11 * det, M12 = -d21 * det, M13 = d31 * det, M14 = -d41 * det,
                M21 = -d12 * det, M22 = d22 * det, M23 = -d32 * det, M24 = d42 * det,
                M31 = d13 * det, M32 = -d23 * det, M33 = d33 * det, M34 = -d43 * det,
                M41 = -d14 * det, M42 = d24 * det, M43 = -d34 * det, M44 = d44 * det
            };
        }

        public static Matrix Scaling(Vector3 scale)
        {
            return new Matrix { M11 = scale.X, M22 = scale.Y, M33 = scale.Z, M44 = 1f };
        }

        public static Matrix Translation(Vector3 value)
        {
            // Starting from Identity leaves rotation and scale untouched. The fourth row is added
            // to a point because the point's w is 1, and TransformNormal drops it.
            Matrix result = Identity;
            result.M41 = value.X;
            result.M42 = value.Y;
            result.M43 = value.Z;
            return result;
        }

        public static Matrix RotationQuaternion(Quaternion q)
        {
            // Expects a unit quaternion. Example: (0, 1, 0, 0), a half-turn about Y, gives M11 =
            // -1, M22 = 1 and M33 = -1, which flips X and Z.
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            float xy = q.X * q.Y, zw = q.Z * q.W, zx = q.Z * q.X;
            float yw = q.Y * q.W, yz = q.Y * q.Z, xw = q.X * q.W;
            return new Matrix
            {
                M11 = 1f - 2f * (yy + zz), M12 = 2f * (xy + zw), M13 = 2f * (zx - yw),
                M21 = 2f * (xy - zw), M22 = 1f - 2f * (zz + xx), M23 = 2f * (yz + xw),
                M31 = 2f * (zx + yw), M32 = 2f * (yz - xw), M33 = 1f - 2f * (yy + xx),
                M44 = 1f
            };
        }

        // Roll about Z, then pitch about X, then yaw about Y.
        public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            return RotationQuaternion(Quaternion.RotationYawPitchRoll(yaw, pitch, roll));
        }

        public static void OrthoOffCenterLH(float left, float right, float bottom, float top, float znear, float zfar, out Matrix result)
        {
            // Depth maps linearly, with znear going to 0 and zfar to 1. Example with left 0, right
            // 800, bottom 600, top 0: M11 = 0.0025, M22 = -1/300, M41 = -1 and M42 = 1. So x from
            // 0 to 800 maps to -1..1, y 0 maps to 1 and y 600 maps to -1.
            float zRange = 1f / (zfar - znear);
            result = Identity;
            result.M11 = 2f / (right - left);
            result.M22 = 2f / (top - bottom);
            result.M33 = zRange;
            result.M41 = (left + right) / (left - right);
            result.M42 = (top + bottom) / (bottom - top);
            result.M43 = -znear * zRange;
        }

        public static Matrix PerspectiveFovLH(float fov, float aspect, float znear, float zfar)
        {
            // yScale is the cotangent of half the vertical field of view; dividing x by aspect
            // keeps view-space squares square on a wide screen.
            float yScale = 1f / (float)Math.Tan(fov * 0.5f);
            float q = zfar / (zfar - znear);
            // M34 = 1 copies view-space z into w and M44 stays 0, so dividing by w gives depth q *
            // (z - znear) / z, which is 0 at znear and 1 at zfar.
            return new Matrix { M11 = yScale / aspect, M22 = yScale, M33 = q, M34 = 1f, M43 = -q * znear };
        }

        public static void Billboard(ref Vector3 objectPosition, ref Vector3 cameraPosition, ref Vector3 cameraUpVector, ref Vector3 cameraForwardVector, out Matrix result)
        {
            // difference runs from the object to the camera and is normalised here. When the
            // squared distance is under 1e-6, the reversed camera forward is used instead so the
            // axes stay defined.
            Vector3 difference = cameraPosition - objectPosition;
            float lengthSq = difference.LengthSquared();
            difference = lengthSq < 1e-6f ? -cameraForwardVector : difference * (float)(1.0 / Math.Sqrt(lengthSq));

            // The object's Z axis points at the camera, X is up crossed with Z, and Y completes
            // the set. Y is already unit length because it is the cross product of two
            // perpendicular unit vectors.
            Vector3 crossed = Vector3.Normalize(Vector3.Cross(cameraUpVector, difference));
            Vector3 final = Vector3.Cross(difference, crossed);
            result = FromAxes(crossed, final, difference, objectPosition);
        }

        // XNA semantics: rotates about rotateAxis only, facing the camera as far as the axis allows.
        public static void ConstrainedBillboard(ref Vector3 objectPosition, ref Vector3 cameraPosition, ref Vector3 rotateAxis, Vector3? cameraForwardVector, Vector3? objectForwardVector, out Matrix result)
        {
            const float limit = 0.9982547f;
            Vector3 forward = new Vector3(0f, 0f, -1f);
            Vector3 right = Vector3.UnitX;

            // Unlike in Billboard, direction runs from the camera to the object. For positions
            // that coincide, it falls back to the reversed camera forward or, when none is given,
            // to (0, 0, -1).
            Vector3 direction = objectPosition - cameraPosition;
            float lengthSq = direction.LengthSquared();
            direction = lengthSq < 0.0001f
                ? (cameraForwardVector.HasValue ? -cameraForwardVector.Value : forward)
                : direction * (1f / (float)Math.Sqrt(lengthSq));

            Vector3 side;
            Vector3 face;
            // When the view direction lies within limit of the axis in either sense, crossing the
            // two would give a near-zero side vector. The face is then taken from the object
            // forward, the default forward or UnitX, whichever is not itself parallel to the axis.
            if (Math.Abs(Vector3.Dot(rotateAxis, direction)) > limit)
            {
                face = objectForwardVector ?? forward;
                if (Math.Abs(Vector3.Dot(rotateAxis, face)) > limit)
                {
                    face = Math.Abs(Vector3.Dot(rotateAxis, forward)) > limit ? right : forward;
                }

                side = Vector3.Normalize(Vector3.Cross(rotateAxis, face));
                face = Vector3.Normalize(Vector3.Cross(side, rotateAxis));
            }
            else
            {
                // face equals the view direction with its component along the axis removed, so the
                // billboard turns only about the axis.
                side = Vector3.Normalize(Vector3.Cross(rotateAxis, direction));
                face = Vector3.Normalize(Vector3.Cross(side, rotateAxis));
            }

            result = FromAxes(side, rotateAxis, face, objectPosition);
        }

        private static Matrix FromAxes(Vector3 x, Vector3 y, Vector3 z, Vector3 translation)
        {
            return new Matrix
            {
                M11 = x.X, M12 = x.Y, M13 = x.Z,
                M21 = y.X, M22 = y.Y, M23 = y.Z,
                M31 = z.X, M32 = z.Y, M33 = z.Z,
                M41 = translation.X, M42 = translation.Y, M43 = translation.Z, M44 = 1f
            };
        }

        public static Matrix Transformation(Vector3 scalingCenter, Quaternion scalingRotation, Vector3 scaling, Vector3 rotationCenter, Quaternion rotation, Vector3 translation)
        {
            Matrix sr = RotationQuaternion(scalingRotation);
            // Read left to right: move the scaling centre to the origin, rotate into the scaling
            // frame (for a unit rotation the transpose is its inverse), scale, rotate back and
            // move back. The rotation about rotationCenter follows in the same way, then the final
            // translation.
            return Translation(-scalingCenter) * Transpose(sr) * Scaling(scaling) * sr * Translation(scalingCenter)
                * Translation(-rotationCenter) * RotationQuaternion(rotation) * Translation(rotationCenter) * Translation(translation);
        }

        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            // For Scaling * Rotation * Translation, each of the first three rows is a rotation row
            // times one scale factor, so the row lengths give the scale and the fourth row holds
            // the translation.
            translation = new Vector3(M41, M42, M43);
            scale = new Vector3(
                (float)Math.Sqrt(M11 * M11 + M12 * M12 + M13 * M13),
                (float)Math.Sqrt(M21 * M21 + M22 * M22 + M23 * M23),
                (float)Math.Sqrt(M31 * M31 + M32 * M32 + M33 * M33));

            // A zero-length row cannot be divided out. Returning false signals that rotation was
            // not recovered, while scale and translation are still filled in.
            if (Math.Abs(scale.X) < 1e-6f || Math.Abs(scale.Y) < 1e-6f || Math.Abs(scale.Z) < 1e-6f)
            {
                rotation = Quaternion.Identity;
                return false;
            }

            // Dividing each row by its length leaves a pure rotation for RotationMatrix; the other
            // entries come from Identity, so translation plays no part.
            Matrix r = Identity;
            r.M11 = M11 / scale.X; r.M12 = M12 / scale.X; r.M13 = M13 / scale.X;
            r.M21 = M21 / scale.Y; r.M22 = M22 / scale.Y; r.M23 = M23 / scale.Y;
            r.M31 = M31 / scale.Z; r.M32 = M32 / scale.Z; r.M33 = M33 / scale.Z;
            rotation = Quaternion.RotationMatrix(r);
            return true;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static readonly Quaternion Zero = new Quaternion();
        public static readonly Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            // A quaternion uses sines and cosines of half angles. Example: yaw = pi alone gives sy
            // = 1 and cy near 0, so the result is about (0, 1, 0, 0), a half-turn about Y.
            float sr = (float)Math.Sin(roll * 0.5f), cr = (float)Math.Cos(roll * 0.5f);
            float sp = (float)Math.Sin(pitch * 0.5f), cp = (float)Math.Cos(pitch * 0.5f);
            float sy = (float)Math.Sin(yaw * 0.5f), cy = (float)Math.Cos(yaw * 0.5f);
            return new Quaternion(
                cy * sp * cr + sy * cp * sr,
                sy * cp * cr - cy * sp * sr,
                cy * cp * sr - sy * sp * cr,
                cy * cp * cr + sy * sp * sr);
        }

        public static Quaternion RotationMatrix(Matrix m)
        {
            // When the trace is positive, sqrt(trace + 1) is at least 1, so dividing by it is well
            // conditioned. Example: Identity has trace 3, so sqrt = 2 and half = 0.25, giving (0,
            // 0, 0, 1).
            float scale = m.M11 + m.M22 + m.M33;
            float sqrt;
            float half;
            if (scale > 0f)
            {
                sqrt = (float)Math.Sqrt(scale + 1f);
                half = 0.5f / sqrt;
                return new Quaternion((m.M23 - m.M32) * half, (m.M31 - m.M13) * half, (m.M12 - m.M21) * half, sqrt * 0.5f);
            }

            // Otherwise the largest diagonal entry decides which of X, Y or Z comes from the
            // square root, which keeps the root's argument away from zero; the other components
            // come from sums and differences of off-diagonal pairs.
            if (m.M11 >= m.M22 && m.M11 >= m.M33)
            {
                sqrt = (float)Math.Sqrt(1f + m.M11 - m.M22 - m.M33);
                half = 0.5f / sqrt;
                return new Quaternion(0.5f * sqrt, (m.M12 + m.M21) * half, (m.M13 + m.M31) * half, (m.M23 - m.M32) * half);
            }

            if (m.M22 > m.M33)
            {
                sqrt = (float)Math.Sqrt(1f + m.M22 - m.M11 - m.M33);
                half = 0.5f / sqrt;
                return new Quaternion((m.M21 + m.M12) * half, 0.5f * sqrt, (m.M32 + m.M23) * half, (m.M31 - m.M13) * half);
            }

            sqrt = (float)Math.Sqrt(1f + m.M33 - m.M11 - m.M22);
            half = 0.5f / sqrt;
            return new Quaternion((m.M31 + m.M13) * half, (m.M32 + m.M23) * half, 0.5f * sqrt, (m.M12 - m.M21) * half);
        }
    }
}
