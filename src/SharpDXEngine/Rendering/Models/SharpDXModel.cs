/*
 * Engine model that keeps its vertices in the SharpDX vertex format. The base class receives the
 * vertex count and indices and reads positions through GetVertexPositionAt. ClearData drops the
 * vertex array before the base clears its own data.
 */
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering.Models;
using Torrarex.SharpDXEngine.Rendering.Vertices;

namespace Torrarex.SharpDXEngine.Rendering.Models
{
    public class SharpDXModel : Model
    {
        public VertexPositionNormalTexture[] Vertices;

        public SharpDXModel(VertexPositionNormalTexture[] vertices, ushort[] indices) : base(vertices.Length, indices)
        {
            Vertices = vertices;
        }

        protected override Vector3 GetVertexPositionAt(int index)
        {
            return Vertices[index].Position3;
        }

        public override void ClearData()
        {
            Vertices = null;
            base.ClearData();
        }
    }
}
