/*
 * Builds a unit cube centered on the origin as 36 non-indexed vertices, with six per face forming
 * two triangles. The vertices are stored in a flat float array that VertexBufferPackage uploads
 * lazily, and the bounding box and vertex description are set to match.
 */
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Vertices;
using Torrarex.SharpDXEngine.Resources;
using SharpDX.Direct3D;

namespace Torrarex.SharpDXEngine.Rendering.Geometry
{
    public class CubeGeometry : BaseGeometry
    {
        public override void Initialize()
        {
            // Each row holds ten floats, read in the VertexPositionColorTexture layout: x, y, z
            // and a w of 1, then an RGBA color shared by the whole face, then u and v. The faces
            // lie at z -0.5, z 0.5, y 0.5, y -0.5, x -0.5 and x 0.5, in that order. The float
            // count becomes a vertex count by dividing by stride / 4, so the row width must equal
            // the description's stride in floats.
            Vertices = VertexBufferPackage.Create(new float[]
            {
                //Face 1
                -0.5f, -0.5f, -0.5f,   1f, 1f, 0f, 0f, 1f,  0f, 0f,
                -0.5f, 0.5f, -0.5f,    1f, 1f, 0f, 0f, 1f,  0f, 1f,
                0.5f, 0.5f, -0.5f,     1f, 1f, 0f, 0f, 1f,  1f, 1f,
                -0.5f, -0.5f, -0.5f,   1f, 1f, 0f, 0f, 1f,  0f, 0f,
                0.5f, 0.5f, -0.5f,     1f, 1f, 0f, 0f, 1f,  1f, 1f,
                0.5f, -0.5f, -0.5f,    1f, 1f, 0f, 0f, 1f,  1f, 0f,
                //Face 2
                -0.5f, -0.5f, 0.5f,    1f, 0f, 1f, 0f, 1f,  0f, 0f,
                0.5f, 0.5f, 0.5f,      1f, 0f, 1f, 0f, 1f,  1f, 1f,
                -0.5f, 0.5f, 0.5f,     1f, 0f, 1f, 0f, 1f,  0f, 1f,
                -0.5f, -0.5f, 0.5f,    1f, 0f, 1f, 0f, 1f,  0f, 0f,
                0.5f, -0.5f, 0.5f,     1f, 0f, 1f, 0f, 1f,  1f, 0f,
                0.5f, 0.5f, 0.5f,      1f, 0f, 1f, 0f, 1f,  1f, 1f,
                //Face 3
                -0.5f, 0.5f, -0.5f,    1f, 0f, 0f, 1f, 1f,  0f, 0f,
                -0.5f, 0.5f, 0.5f,     1f, 0f, 0f, 1f, 1f,  0f, 1f,
                0.5f, 0.5f, 0.5f,      1f, 0f, 0f, 1f, 1f,  1f, 1f,
                -0.5f, 0.5f, -0.5f,    1f, 0f, 0f, 1f, 1f,  0f, 0f,
                0.5f, 0.5f, 0.5f,      1f, 0f, 0f, 1f, 1f,  1f, 1f,
                0.5f, 0.5f, -0.5f,     1f, 0f, 0f, 1f, 1f,  1f, 0f,

                //Face 4
                -0.5f, -0.5f, -0.5f, 1f, 1f, 1f, 0f, 1f,  0f, 0f,
                0.5f, -0.5f, 0.5f,   1f, 1f, 1f, 0f, 1f, 1f, 1f,
                -0.5f, -0.5f, 0.5f,  1f, 1f, 1f, 0f, 1f, 0f, 1f,
                -0.5f, -0.5f, -0.5f, 1f, 1f, 1f, 0f, 1f, 0f, 0f,
                0.5f, -0.5f, -0.5f,  1f, 1f, 1f, 0f, 1f, 1f, 0f,
                0.5f, -0.5f, 0.5f,   1f, 1f, 1f, 0f, 1f, 1f, 1f,

                //Face 5
                -0.5f, -0.5f, -0.5f, 1f, 1f, 0f, 1f, 1f,  0f, 0f,
                -0.5f, -0.5f, 0.5f,  1f, 1f, 0f, 1f, 1f,  0f, 1f,
                -0.5f, 0.5f, 0.5f,   1f, 1f, 0f, 1f, 1f,  1f, 1f,
                -0.5f, -0.5f, -0.5f, 1f, 1f, 0f, 1f, 1f,  0f, 0f,
                -0.5f, 0.5f, 0.5f,   1f, 1f, 0f, 1f, 1f,  1f, 1f,
                -0.5f, 0.5f, -0.5f,  1f, 1f, 0f, 1f, 1f,  1f, 0f,

                //Face 6
                0.5f, -0.5f, -0.5f, 1f, 0f, 1f, 1f, 1f,   0f, 0f,
                0.5f, 0.5f, 0.5f,  1f, 0f, 1f, 1f, 1f,    1f, 1f,
                0.5f, -0.5f, 0.5f,   1f, 0f, 1f, 1f, 1f,  0f, 1f,
                0.5f, -0.5f, -0.5f, 1f, 0f, 1f, 1f, 1f,   0f, 0f,
                0.5f, 0.5f, -0.5f,  1f, 0f, 1f, 1f, 1f,   1f, 0f,
                0.5f, 0.5f, 0.5f,   1f, 0f, 1f, 1f, 1f,   1f, 1f,
            }, VertexPositionColorTexture.Desc, PrimitiveTopology.TriangleList);
            // Spans exactly the vertex positions, from -0.5 to 0.5 on every axis.
            BoundingBox = new BoundingBox(-0.5f, -0.5f, -0.5f, 0.5f, 0.5f, 0.5f);
            // Kept equal to the description given to Create, whose stride set both the vertex
            // count and the binding stride.
            VertexDesc = VertexPositionColorTexture.Desc;
        }

    }
}
