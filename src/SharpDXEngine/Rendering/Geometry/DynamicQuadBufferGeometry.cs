/*
 * Builds the vertex and index contents of a fixed-capacity batch of quads. Every group of four
 * vertices is filled with the same white unit quad from QuadGeometryData, and every group of six
 * indices joins those four into two triangles. SetBufferData is the override through which the
 * base DynamicBufferGeometry receives the filled arrays, the vertex description and the topology.
 * The capacity chosen at construction therefore fixes how many quads the arrays hold.
 */
namespace Torrarex.SharpDXEngine.Rendering.Geometry
{
    using System.Runtime.InteropServices.WindowsRuntime;
    using Maths = GameEngine.Maths;
    using GameEngine.Cinematography;
    using Core;
    using Vertices;
    using SharpDX.Direct3D;


    public class DynamicQuadBufferGeometry : DynamicBufferGeometry<VertexPositionColorTexture>
    {
        public DynamicQuadBufferGeometry() : base(0, 0) { }
        /// <summary>
        /// Capacity example: maxQuads = 3 gives 12 vertices and 18 indices.
        /// </summary>
        public DynamicQuadBufferGeometry(int maxQuads) : base(maxQuads * QuadGeometryData.VerticesPerQuad, maxQuads * QuadGeometryData.IndicesPerQuad) { }

        protected override void SetBufferData(out IVertexDescription vertexDesc, out PrimitiveTopology topology)
        {
            var numQuads = this.NumVertices / QuadGeometryData.VerticesPerQuad;
            var quadData = new VertexPositionColorTexture[]
            {
                new VertexPositionColorTexture(QuadGeometryData.VertexPosition0, new Maths.Color4(1.0f), QuadGeometryData.Uv0),
                new VertexPositionColorTexture(QuadGeometryData.VertexPosition1, new Maths.Color4(1.0f), QuadGeometryData.Uv1),
                new VertexPositionColorTexture(QuadGeometryData.VertexPosition2, new Maths.Color4(1.0f), QuadGeometryData.Uv2),
                new VertexPositionColorTexture(QuadGeometryData.VertexPosition3, new Maths.Color4(1.0f), QuadGeometryData.Uv3),
            };

            for (int v = 0; v < this.NumVertices; ++v)
                this.VertexData[v] = quadData[v % QuadGeometryData.VerticesPerQuad];

            int iVertex = 0;
            int iIndex = 0;
            // Quad q = 2 starts at iVertex 8 and writes 8, 9, 10, 8, 11, 9 into IndexData[12..17];
            // both triangles share the diagonal between corners 0 and 1.
            for (int q = 0; q < numQuads; ++q)
            {
                // Specific to clockwise-face winding.
                this.IndexData[iIndex++] = (ushort)(iVertex + 0);
                this.IndexData[iIndex++] = (ushort)(iVertex + 1);
                this.IndexData[iIndex++] = (ushort)(iVertex + 2);

                this.IndexData[iIndex++] = (ushort)(iVertex + 0);
                this.IndexData[iIndex++] = (ushort)(iVertex + 3);
                this.IndexData[iIndex++] = (ushort)(iVertex + 1);

                iVertex += QuadGeometryData.VerticesPerQuad;
            }

            vertexDesc = VertexPositionColorTexture.Desc;
            topology = PrimitiveTopology.TriangleList;
        }

        protected override void DisposeInternal()
        {
            base.DisposeInternal();
        }
    }
}
