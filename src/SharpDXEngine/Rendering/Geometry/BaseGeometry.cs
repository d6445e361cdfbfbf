/*
 * Holds one mesh's vertex buffer package, an optional index buffer package, its vertex description
 * and its bounding box, and turns them into Direct3D 11 draw calls. PreDraw writes the buffers and
 * topology into the render context's pipeline state. Draw then issues an indexed draw when indices
 * exist, or a plain vertex draw otherwise, using counts captured when each package was assigned.
 */
namespace Torrarex.SharpDXEngine.Rendering.Geometry
{
    using System;
    using Vertices;
    using Core;
    using GameEngine.Maths;
    using Win10.Core.Utils;
    using SharpDX.Direct3D11;
    using Buffer = SharpDX.Direct3D11.Buffer;


    public abstract class BaseGeometry : FinalizerDisposableComponent, IGeometry
    {
        private IndexBufferPackage _Indices;
        public IndexBufferPackage Indices
        {
            get { return this._Indices; }
            // Disposes the package being replaced and registers the new one for disposal, so the
            // geometry owns whatever it is given. The count is refreshed only for a non-null
            // value. Assigning null keeps the old count, but Draw then takes the vertex path.
            protected set
            {
                this.SafeDispose(ref this._Indices);
                this._Indices = this.ToDispose(value);
                if (this._Indices != null)
                    this.NumIndices = this._Indices.BufferCount;
            }
        }
        protected int NumIndices;

        private VertexBufferPackage _Vertices;
        public VertexBufferPackage Vertices
        {
            get { return this._Vertices; }
            protected set
            {
                this.SafeDispose(ref this._Vertices);
                this._Vertices = this.ToDispose(value);
                if (this._Vertices != null)
                    this.NumVertices = this._Vertices.BufferCount;
            }
        }
        protected int NumVertices;

        public IVertexDescription VertexDesc { get; protected set; }

        protected BoundingBox BoundingBox;

        public abstract void Initialize();

        /// <summary>
        /// Vertices must be set before this runs. When Indices is null, a null index buffer is
        /// bound, which matches the vertex-only path in Draw.
        /// </summary>
        public void PreDraw(RenderContext context)
        {
            var pipelineState = context.State;

            VertexBufferBinding vertexBinding;
            Buffer indexBuffer = null;

            this.Vertices.GetVertexBinding(context.Devices, out vertexBinding);
            if (this.Indices != null)
                this.Indices.GetBuffer(context.Devices, out indexBuffer);

            pipelineState.VertexBuffer = vertexBinding;
            pipelineState.IndexBuffer = indexBuffer;
            pipelineState.PrimitiveTopology = this.Vertices.Topology;
        }

        /// <summary>
        /// Draws the whole mesh. Call PreDraw first so the pipeline state holds this geometry's
        /// buffers.
        /// </summary>
        public virtual void Draw(RenderContext context)
        {
            if (this.Indices != null)
                this.DrawIndices(context, this.NumIndices);
            else
                this.DrawVertices(context, this.NumVertices);
        }

        public void DrawIndices(RenderContext context, int numIndices)
        {
            context.Devices.Context3D.DrawIndexed(numIndices, 0, 0);
        }

        /// <summary>
        /// startIndex and baseVertex go straight to DrawIndexed, so a subrange of the bound indices
        /// can be drawn, with baseVertex added to each index read.
        /// </summary>
        public void DrawIndices(RenderContext context, int numIndices, int startIndex, int baseVertex)
        {
            context.Devices.Context3D.DrawIndexed(numIndices, startIndex, baseVertex);
        }

        public void DrawVertices(RenderContext context, int numVertices)
        {
            context.Devices.Context3D.Draw(numVertices, 0);
        }

        public void DrawVertices(RenderContext context, int numVertices, int startVertex)
        {
            context.Devices.Context3D.Draw(numVertices, startVertex);
        }

        public void GetBoundingBox(out BoundingBox boundingBox)
        {
            boundingBox = this.BoundingBox;
        }
    }
}
