/*
 * Pairs a parsed SharpDXModel with the render geometry built from it. The constructor initializes
 * the model, then creates a triangle-list vertex buffer, an index buffer and the model's bounding
 * box as one geometry. It registers that geometry through ToDispose so it is released with the
 * package.
 */
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.Models;
using Torrarex.Win10.Core.Utils;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Geometry;
using Torrarex.SharpDXEngine.Rendering.Vertices;
using SharpDX.Direct3D;

namespace Torrarex.SharpDXEngine.Rendering.Models
{
    public class ModelResourcePackage : FinalizerDisposableComponent
    {
        private static int IdCounter;

        public readonly int Id;
        public SharpDXModel Model;
        public IGeometry Geometry;

        public ModelResourcePackage(SharpDXModel model)
        {
            // Ids come from one static counter shared by every package, so they run 0, 1, 2 in
            // construction order.
            Id = IdCounter++;
            Model = model;

            model.Initialize();

            // Prepare graphics-related render data
            Geometry = ToDispose(new CustomGeometry(VertexBufferPackage.Create(model.Vertices, VertexPositionNormalTexture.Desc, PrimitiveTopology.TriangleList),
                VertexPositionNormalTexture.Desc, IndexBufferPackage.Create(model.Indices), model.BoundingBox));
        }

    }
}
