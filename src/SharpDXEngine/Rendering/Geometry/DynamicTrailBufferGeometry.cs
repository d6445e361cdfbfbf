/*
 * Prepares a vertex-only buffer for a trail drawn as a triangle strip, with two vertices per trail
 * point and no indices. SetBufferData seeds every slot up to MaxVertices with the same white
 * vertex at (1,1,1), using the Uvs[0,0] texture coordinate.
 */
namespace Torrarex.SharpDXEngine.Rendering.Geometry
{
    using System.Runtime.InteropServices.WindowsRuntime;
    using Maths = GameEngine.Maths;
    using GameEngine.Cinematography;
    using Core;
    using Vertices;
    using SharpDX.Direct3D;

    public class DynamicTrailBufferGeometry : DynamicBufferGeometry<VertexPositionColorTexture>
    {
        /// <summary>
        /// A 2×2 table of UVs inset by 0.1 from each edge of the texture.
        /// </summary>
        public static Maths.Vector2[,] Uvs = new Maths.Vector2[,]
        {
            {new Maths.Vector2(0.1f,0.1f), new Maths.Vector2(0.9f, 0.1f)},
            {new Maths.Vector2(0.1f,0.9f), new Maths.Vector2(0.9f, 0.9f)}
        };

        public const int VerticesPerTrailPoint = 2;

        public DynamicTrailBufferGeometry() : base(0, 0) { }
        /// <summary>
        /// Example: 5 trail points give 10 vertices, which a strip turns into 8 triangles.
        /// </summary>
        public DynamicTrailBufferGeometry(int maxTrailPoints) : base(maxTrailPoints * VerticesPerTrailPoint, 0) { }

        protected override void SetBufferData(out IVertexDescription vertexDesc, out PrimitiveTopology topology)
        {
            var pos = new Maths.Vector3(1.0f);
            var color = new Maths.Color4(1.0f);
            var vertices = new VertexPositionColorTexture[]
            {
                new VertexPositionColorTexture(pos, color, Uvs[0, 0]),
                new VertexPositionColorTexture(pos, color, Uvs[0, 0]),
            };

            for (int v = 0; v < this.MaxVertices; ++v)
                this.VertexData[v] = vertices[v % VerticesPerTrailPoint];

            vertexDesc = VertexPositionColorTexture.Desc;
            topology = PrimitiveTopology.TriangleStrip;
        }
    }
}
