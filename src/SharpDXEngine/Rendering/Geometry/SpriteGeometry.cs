/*
 * Builds a white unit quad in the z = 0 plane, centered on the origin, as 24 non-indexed vertices.
 * These are four copies of the same two triangles, each copy with a different texture mapping. The
 * vertices are uploaded lazily through VertexBufferPackage, and the bounding box and vertex
 * description are set to match.
 */
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Vertices;
using Torrarex.SharpDXEngine.Resources;
using SharpDX.Direct3D;

namespace Torrarex.SharpDXEngine.Rendering.Geometry
{
    public class SpriteGeometry : BaseGeometry
    {
        /// <summary>
        /// Only assigns fields; the GPU buffer itself is created on the first GetBuffer call with a
        /// device.
        /// </summary>
        public override void Initialize()
        {
            // Each group of six vertices repeats the corners (-0.5,-0.5), (0.5,0.5), (-0.5,0.5)
            // and (-0.5,-0.5), (0.5,-0.5), (0.5,0.5) with the same winding. Only the texture
            // coordinates change: vertices 0 to 5 map the image directly, 6 to 11 mirror u, 12 to
            // 17 mirror v, and 18 to 23 mirror both. For example, the corner (-0.5,-0.5) gets
            // (0,0), (1,0), (0,1) and (1,1) in the four groups. The element type is not float, so
            // the vertex count is simply the array length, 24.
            Vertices = VertexBufferPackage.Create(new[]
            {
                new VertexPositionColorTexture(new Vector4(-0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 0.0f)),
                new VertexPositionColorTexture(new Vector4(-0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(1.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, -0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 1.0f)),
                new VertexPositionColorTexture(new Vector4(0.5f, 0.5f, 0.0f, 1.0f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), new Vector2(0.0f, 0.0f))
            }, VertexPositionColorTexture.Desc, PrimitiveTopology.TriangleList);

            // Minimum and maximum z are both 0, so the box is flat and matches the quad exactly.
            BoundingBox = new BoundingBox(-0.5f, -0.5f, 0f, 0.5f, 0.5f, 0f);
            // The same description passed to Create, whose stride set the binding stride.
            VertexDesc = VertexPositionColorTexture.Desc;
        }
    }
}
