/*
 * Wraps vertex and optional index packages built elsewhere and takes ownership of them through the
 * base setters, so Initialize has nothing to do.
 */
namespace Torrarex.SharpDXEngine.Rendering.Geometry
{
    using System;
    using Vertices;
    using Core;
    using GameEngine.Maths;
    using Win10.Core;
    using Win10.Core.Utils;
    using Buffer = SharpDX.Direct3D11.Buffer;


    public class CustomGeometry : BaseGeometry
    {
        public CustomGeometry(VertexBufferPackage vertices, IVertexDescription vertexDesc, BoundingBox aabb) : 
            this(vertices, vertexDesc, null, aabb) { }

        public CustomGeometry(VertexBufferPackage vertices, IVertexDescription vertexDesc, IndexBufferPackage indices, BoundingBox aabb)
        {
            this.Vertices = vertices;
            // A null indices value is allowed and makes Draw use non-indexed drawing.
            this.Indices = indices;
            this.VertexDesc = vertexDesc;
            this.BoundingBox = aabb;
        }

        public override void Initialize()
        {
        }
    }
}
