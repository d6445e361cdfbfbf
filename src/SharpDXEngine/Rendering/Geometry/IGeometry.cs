using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.SharpDXEngine.Rendering.Vertices;
using SharpDX.Direct3D11;
using System;

namespace Torrarex.SharpDXEngine.Rendering.Geometry
{
    internal struct BufferLockData
    {
        internal bool Locked;

        internal int NumVertices;
        internal MapMode VerticesMapMode;

        internal int NumIndices;
        internal MapMode IndicesMapMode;
    }

    /// <summary>
    /// Represents an Geometry object.
    /// </summary>
    public interface IGeometry : System.IDisposable
    {
        /// <summary>
        /// Gets the vertex description for the geometry.
        /// </summary>
        IVertexDescription VertexDesc { get; }

        /// <summary>
        /// Returns bounding-box of the Model Geometry (width, height, minLocal, maxLocal).
        /// </summary>
        void GetBoundingBox(out BoundingBox bb);     

        /// <summary>
        /// Initializes the geometry and its resources.
        /// </summary>
        void Initialize();
        
        void PreDraw(RenderContext context);

        /// <summary>
        /// Draws the Geometry using previously set vertex/index data.
        /// </summary>
        void Draw(RenderContext context);

        void DrawIndices(RenderContext context, int numIndices);
        void DrawIndices(RenderContext context, int numIndices, int startIndex, int baseVertex);
        void DrawVertices(RenderContext context, int numVertices);
        void DrawVertices(RenderContext context, int numVertices, int startVertex);
    }
}
