using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Geometry;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.SharpDXEngine.Rendering.Shaders;

namespace Torrarex.SharpDXEngine.Rendering.Geometries
{
    /// <summary>
    /// Draws a unit quad coloured per vertex: the solid colour of a rectangle request, or its gradient
    /// (GradientFrom on the top edge, GradientTo on the bottom edge). Depth and depth-buffer choice are a sprite's;
    /// the quad has its own dynamic geometry and is never batched.
    /// </summary>
    public class RectangleRenderer : SpriteRenderer
    {
        public RectangleRenderer()
        {
            BatchingEnabled = false;
        }

        public void UpdateVertexesColor(IRectangleRenderRequest request, RenderDeviceManager devices)
        {
            var quad = (DynamicQuadBufferGeometry)Geometry;

            quad.Lock(QuadGeometryData.VerticesPerQuad, out int offset);
            for (int i = offset; i < offset + QuadGeometryData.VerticesPerQuad; i++)
            {
                // The top edge of the quad is where the texture's v is 0.
                bool top = quad.VertexData[i].TexCoord.Y == 0f;
                quad.VertexData[i].Color = !request.Gradient ? request.Color : top ? request.GradientFrom : request.GradientTo;
            }
            quad.Unlock(devices);
        }

        protected override IGeometry InitializeGeometry()
        {
            var quad = new DynamicQuadBufferGeometry(1);
            quad.Initialize();
            return quad;
        }

        protected override void DrawGeometry(IMaterialImplementation material, ShaderTechnique technique, RenderContext context)
        {
            Geometry.Draw(context);
        }
    }
}
