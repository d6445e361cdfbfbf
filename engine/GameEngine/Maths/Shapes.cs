/*
 * Defines two value types with a sequential float layout: a rectangle given by a corner position
 * and a size, and an axis-aligned box given by its minimum and maximum corners.
 */
using System.Runtime.InteropServices;

namespace Torrarex.GameEngine.Maths
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Rectangle
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public Rectangle(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BoundingBox
    {
        public Vector3 Minimum;
        public Vector3 Maximum;

        public BoundingBox(Vector3 minimum, Vector3 maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public BoundingBox(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
            : this(new Vector3(minX, minY, minZ), new Vector3(maxX, maxY, maxZ))
        {
        }

        /// <summary>
        /// Width and Height are worked out from the corners, and nothing keeps Maximum above
        /// Minimum, so swapped corners give negative sizes.
        /// </summary>
        public float Width => Maximum.X - Minimum.X;

        public float Height => Maximum.Y - Minimum.Y;
    }
}
