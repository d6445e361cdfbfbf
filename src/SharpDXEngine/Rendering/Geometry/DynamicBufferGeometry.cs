/*
 * Keeps CPU-side vertex and index arrays mirrored into GPU buffers that are refilled piece by
 * piece. The caller calls Lock with how many elements it will write, fills VertexData and
 * IndexData starting at the returned positions, then calls Unlock. Unlock copies just that range
 * into the mapped buffer and advances the positions. Appends use no-overwrite mapping. A discard
 * mapping restarts at zero on the first update after a resize, when the range would pass the end,
 * or when RenderingOptions forces it. ResizeBuffer replaces arrays and packages, and subclasses
 * supply layout and topology through SetBufferData.
 */
using System;
using System.Runtime.InteropServices;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Vertices;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace Torrarex.SharpDXEngine.Rendering.Geometry
{
    [ComVisible(true)]
    public abstract class DynamicBufferGeometry<TVertexType> : BaseGeometry where TVertexType : struct
    {
        public TVertexType[] VertexData;
        public ushort[] IndexData;
        public int MaxVertices { get; private set; }
        public int MaxIndices { get; private set; }

        /// <summary>
        /// Next free slot in each buffer; everything before it has been written since the last
        /// discard.
        /// </summary>
        private int _vertexBufferPosition;
        private int _indexBufferPosition;
        /// <summary>
        /// Both first-update flags stay true until the first lock after creation or resize, forcing
        /// a discard so the new buffer starts from zero.
        /// </summary>
        private bool _verticesFirstUpdate;
        private bool _indicesFirstUpdate;
        private BufferLockData _lockData;

        protected DynamicBufferGeometry()
            : this(0, 0)
        {

        }

        protected DynamicBufferGeometry(int maxVertices, int maxIndices)
        {
            MaxVertices = maxVertices;
            MaxIndices = maxIndices;
            _indicesFirstUpdate = true;
            _verticesFirstUpdate = true;
        }

        public override void Initialize()
        {
            ResizeBuffer(MaxVertices, MaxIndices, true);
        }

        public void Lock(int numVerticesToUpdate, out int vertexPosition)
        {
            int indexPosition;

            Lock(numVerticesToUpdate, 0, out vertexPosition, out indexPosition);
        }

        public void Lock(int numVerticesToUpdate, int numIndicesToUpdate, out int vertexPosition, out int indexPosition)
        {
            // Lock and Unlock must alternate; a second Lock without an Unlock throws.
            if (_lockData.Locked)
            {
                throw new Exception("Buffer already locked");
            }

            _lockData.Locked = true;
            if (numVerticesToUpdate > NumVertices)
            {
                numVerticesToUpdate = NumVertices;
            }

            if (numIndicesToUpdate > NumIndices)
            {
                numIndicesToUpdate = NumIndices;
            }
            _lockData.NumVertices = numVerticesToUpdate;
            _lockData.VerticesMapMode = MapMode.WriteNoOverwrite;
            // Example: with 100 vertices, position 80 and 30 requested, 80 + 30 exceeds 100, so
            // the buffer is discarded and writing restarts at 0. A request of zero never triggers
            // a discard unless the option forces one.
            if (RenderingOptions.ForceDiscardOnDynamicGeometryUpdates || (numVerticesToUpdate > 0 && (_verticesFirstUpdate || _vertexBufferPosition + numVerticesToUpdate > NumVertices)))
            {
                _verticesFirstUpdate = false;
                _vertexBufferPosition = 0;
                _lockData.VerticesMapMode = MapMode.WriteDiscard;
            }
            _lockData.NumIndices = numIndicesToUpdate;
            _lockData.IndicesMapMode = MapMode.WriteNoOverwrite;
            if (RenderingOptions.ForceDiscardOnDynamicGeometryUpdates || (numIndicesToUpdate > 0 && (_indicesFirstUpdate || _indexBufferPosition + numIndicesToUpdate > NumIndices)))
            {
                _indicesFirstUpdate = false;
                _indexBufferPosition = 0;
                _lockData.IndicesMapMode = MapMode.WriteDiscard;
            }
            vertexPosition = _vertexBufferPosition;
            indexPosition = _indexBufferPosition;
        }

        public void Unlock(RenderDeviceManager deviceManager)
        {
            if (!_lockData.Locked)
            {
                throw new Exception("Buffer not locked");
            }

            _lockData.Locked = false;
            if (_lockData.NumVertices > 0)
            {
                DataStream stream;
                Buffer buffer;
                Vertices.GetBuffer(deviceManager, out buffer);
                deviceManager.Context3D.MapSubresource(buffer, _lockData.VerticesMapMode, MapFlags.None, out stream);
                // Seeks to the byte offset of the reserved slot and copies the same slice of
                // VertexData, so array index and buffer index coincide. For a 40-byte vertex, slot
                // 80 starts at byte 3200.
                stream.Position = Utilities.SizeOf<TVertexType>() * _vertexBufferPosition;
                stream.WriteRange(VertexData, _vertexBufferPosition, _lockData.NumVertices);
                deviceManager.Context3D.UnmapSubresource(buffer, 0);
                stream.Dispose();
                // Moving past the written range makes the next no-overwrite lock land after it.
                _vertexBufferPosition += _lockData.NumVertices;
            }
            if (_lockData.NumIndices > 0)
            {
                DataStream stream;
                Buffer buffer;
                Indices.GetBuffer(deviceManager, out buffer);
                deviceManager.Context3D.MapSubresource(buffer, _lockData.IndicesMapMode, MapFlags.None, out stream);
                stream.Position = Utilities.SizeOf<ushort>() * _indexBufferPosition;
                stream.WriteRange(IndexData, _indexBufferPosition, _lockData.NumIndices);
                deviceManager.Context3D.UnmapSubresource(buffer, 0);
                stream.Dispose();
                _indexBufferPosition += _lockData.NumIndices;
            }
        }

        public void ResizeBuffer(int maxVertices, int maxIndices)
        {
            ResizeBuffer(maxVertices, maxIndices, false);
        }

        private void ResizeBuffer(int maxVertices, int maxIndices, bool forceRecreate)
        {
            // Without forcing, buffers only grow: a request no larger than the current maximums on
            // both counts changes nothing.
            if (!forceRecreate && (MaxVertices >= maxVertices && MaxIndices >= maxIndices))
            {
                return;
            }

            MaxVertices = maxVertices;
            MaxIndices = maxIndices;
            // New buffers start empty, so the first lock on each must discard and begin at
            // position 0.
            _indicesFirstUpdate = true;
            _verticesFirstUpdate = true;
            if (Vertices != null)
            {
                Vertices.Dispose();
            }
            if (Indices != null)
            {
                Indices.Dispose();
            }
            NumIndices = MaxIndices;
            NumVertices = MaxVertices;
            // The arrays are replaced, so earlier CPU data is lost. A zero count leaves both the
            // array and its package null.
            IndexData = NumIndices > 0 ? new ushort[NumIndices] : null;
            VertexData = NumVertices > 0 ? new TVertexType[NumVertices] : null;
            IVertexDescription vertexDesc;
            PrimitiveTopology topology;
            // Runs after the arrays exist, so an override can fill them before the packages
            // capture them.
            SetBufferData(out vertexDesc, out topology);
            Vertices = NumVertices > 0 ? VertexBufferPackage.Create(VertexData, vertexDesc, topology, ResourceUsage.Dynamic, CpuAccessFlags.Write) : null;
            Indices = NumIndices > 0 ? IndexBufferPackage.Create(IndexData) : null;
            VertexDesc = vertexDesc;
        }

        protected virtual void SetTriangleMesh()
        {
        }

        /// <summary>
        /// The default leaves filling to SetTriangleMesh and reports a VertexPositionColorTexture
        /// layout drawn as a triangle list.
        /// </summary>
        protected virtual void SetBufferData(out IVertexDescription vertexDesc, out PrimitiveTopology topology)
        {
            SetTriangleMesh();
            vertexDesc = VertexPositionColorTexture.Desc;
            topology = PrimitiveTopology.TriangleList;
        }
    }
}
