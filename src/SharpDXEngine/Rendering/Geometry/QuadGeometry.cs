/*
 * Holds the shared unit-quad data used by the quad and sprite-batch buffers, plus a standalone
 * quad geometry that writes the same square as six unindexed vertices. The quad spans -0.5 to 0.5
 * in x and y at z = 0. Each corner's UV equals its x,y position plus 0.5, so Uv2 (0,1) goes with
 * VertexPosition2 (-0.5,0.5).
 */
namespace Torrarex.SharpDXEngine.Rendering.Geometry
{
    using Maths = GameEngine.Maths;
    using Core;
    using GameEngine.Rendering;
    using Vertices;
    using GameEngine.Cinematography;
    using SharpDX.Direct3D;

    public static class QuadGeometryData
    {
        /// <summary>
        /// Four shared corners become two triangles through six indices, which is where the 4 and 6
        /// multipliers in the buffer constructors come from.
        /// </summary>
        public const int VerticesPerQuad = 4;
        public const int IndicesPerQuad = 6;

        /// <summary>
        /// Corners are not in perimeter order: 0 and 1 are opposite corners (bottom-left,
        /// top-right), 2 is top-left and 3 is bottom-right. The index pattern 0,1,2 and 0,3,1
        /// therefore splits the quad along the 0–1 diagonal.
        /// </summary>
        public static readonly Maths.Vector3 VertexPosition0 = new Maths.Vector3(-0.5f,-0.5f, 0.0f);
        public static readonly Maths.Vector3 VertexPosition1 = new Maths.Vector3(0.5f,0.5f, 0.0f);
        public static readonly Maths.Vector3 VertexPosition2 = new Maths.Vector3(-0.5f,0.5f, 0.0f);
        public static readonly Maths.Vector3 VertexPosition3 = new Maths.Vector3(0.5f, -0.5f, 0.0f);
        public static Maths.Vector3[] VertexPositions = new[]
        {
            VertexPosition0, VertexPosition1, VertexPosition2, VertexPosition3
        };

        public static readonly Maths.Vector2 Uv0 = Maths.Vector2.Zero;
        public static readonly Maths.Vector2 Uv1 = Maths.Vector2.One;
        public static readonly Maths.Vector2 Uv2 = Maths.Vector2.UnitY;
        public static readonly Maths.Vector2 Uv3 = Maths.Vector2.UnitX;
        public static Maths.Vector2[] Uvs = new Maths.Vector2[]
        {
            Uv0, Uv1, Uv2, Uv3
        };

        /// <summary>
        /// SpriteUvs is a psuedo-array of 16 Vector2s.
        /// [0] - [3] | Uvs[0] - [3] => {0,0} {1,1} {0,1} {1,0}
        /// [4] - [7] | Flipped Horizontal
        /// [8] - [11]| Flipped Vertical
        /// [12]- [15]| Flipped Horizontal & Vertical
        /// </summary>
        public static Maths.Vector2[] SpriteUvs = new Maths.Vector2[]
        {
            Uv0, Uv1, Uv2, Uv3,

            new Maths.Vector2(1,0), new Maths.Vector2(0,1), new Maths.Vector2(1,1), new Maths.Vector2(0,0),

            new Maths.Vector2(0,1), new Maths.Vector2(1,0), new Maths.Vector2(0,0), new Maths.Vector2(1,1),

            new Maths.Vector2(1,1), new Maths.Vector2(0,0), new Maths.Vector2(1,0), new Maths.Vector2(0,1)
        };
    }

    public class QuadGeometry : BaseGeometry
    {
        public QuadGeometry()
            : base()
        {
        }

        public override void Initialize()
        {
            // No index buffer is used here: the six vertices spell out the same two triangles as
            // the indexed pattern, first bottom-left, top-right, top-left, then bottom-left,
            // bottom-right, top-right. Positions are given as Vector4 with w = 1.
            this.Vertices = VertexBufferPackage.Create(new[]
            {
                new VertexPositionColorTexture(
                    new Maths.Vector4(-0.5f, -0.5f, 0.0f, 1.0f),
                    new Maths.Color4(1.0f, 1.0f, 1.0f, 1.0f), 
                    new Maths.Vector2(0, 0)),
                new VertexPositionColorTexture(
                    new Maths.Vector4(0.5f, 0.5f, 0.0f, 1.0f),
                    new Maths.Color4(1.0f, 1.0f, 1.0f, 1.0f), 
                    new Maths.Vector2(1, 1)),
                new VertexPositionColorTexture(
                    new Maths.Vector4(-0.5f, 0.5f, 0.0f, 1.0f),
                    new Maths.Color4(1.0f, 1.0f, 1.0f, 1.0f),
                    new Maths.Vector2(0, 1)),

                new VertexPositionColorTexture(
                    new Maths.Vector4(-0.5f, -0.5f, 0.0f, 1.0f),
                    new Maths.Color4(1.0f, 1.0f, 1.0f, 1.0f), 
                    new Maths.Vector2(0, 0)),
                new VertexPositionColorTexture(
                    new Maths.Vector4(0.5f, -0.5f, 0.0f, 1.0f),
                    new Maths.Color4(1.0f, 1.0f, 1.0f, 1.0f),
                    new Maths.Vector2(1, 0)),
                new VertexPositionColorTexture(
                    new Maths.Vector4(0.5f, 0.5f, 0.0f, 1.0f),
                    new Maths.Color4(1.0f, 1.0f, 1.0f, 1.0f),
                    new Maths.Vector2(1, 1)),
            },
            VertexPositionColorTexture.Desc,
            PrimitiveTopology.TriangleList);

            // The box is flat, with zero depth in z, and matches the quad's x and y extent.
            this.BoundingBox = new Maths.BoundingBox(-0.5f, -0.5f, 0.0f, 0.5f, 0.5f, 0.0f);

            this.VertexDesc = VertexPositionColorTexture.Desc;
        }
    }
}
