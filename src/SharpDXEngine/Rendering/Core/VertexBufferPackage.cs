/*
 * Wraps vertex and index data in packages whose GPU buffer is created lazily. Each Create overload
 * captures the array in a closure that calls Buffer.Create with the matching bind flag. The base
 * class runs that closure on the first GetBuffer call, once a device is available. Vertex packages
 * also record stride and topology and cache a binding built from the buffer, while index packages
 * record only the element count. Buffers are immutable with no CPU access unless other flags are
 * passed.
 */
using System;
using Torrarex.SharpDXEngine.Rendering.Vertices;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace Torrarex.SharpDXEngine.Rendering.Core
{
    /// <summary>
    /// Objeto genérico que almacena los tipos de Buffer relacionados con la geometría.
    /// </summary>
    public class VertexBufferPackage : BufferPackage
    {
        private VertexBufferBinding VertexBinding;
        private readonly int VertexStride;
        /// <summary>
        /// Gets the rendering topology.
        /// </summary>
        /// <value>The rendering topology.</value>
        public PrimitiveTopology Topology { get; private set; }

        private VertexBufferPackage(Func<BufferPackage, RenderDeviceManager, Buffer> createBufferFunc, PrimitiveTopology topology, int vertexCount, int vertexStride)
            : base(createBufferFunc, vertexCount)
        {
            VertexStride = vertexStride;
            Topology = topology;
        }

        public static VertexBufferPackage Create<T>(T[] data, IVertexDescription vertexDesc, PrimitiveTopology topology) where T : struct
        {
            return Create(data, vertexDesc, topology, ResourceUsage.Immutable, CpuAccessFlags.None);
        }

        public static VertexBufferPackage Create<T>(T[] data, IVertexDescription vertexDesc, PrimitiveTopology topology, ResourceUsage usageFlags, CpuAccessFlags accessFlags) where T : struct
        {
            // A flat float array holds several floats per vertex, so the count is divided by
            // floats per vertex. With a 40-byte stride that is 40 / 4 = 10 floats, and 360 floats
            // give 36 vertices. Any other element type counts one vertex per array element.
            var vertexCount = typeof(T) == typeof(float) ? data.Length / (vertexDesc.Stride / 4) : data.Length;
            // The closure only captures the array and reads it when GetBuffer first runs, so edits
            // made to it before then end up in the created buffer.
            return new VertexBufferPackage((me, deviceManager) => Buffer.Create(deviceManager.Device3D, BindFlags.VertexBuffer, data, 0, usageFlags, accessFlags, ResourceOptionFlags.None, 0), topology, vertexCount, vertexDesc.Stride);
        }

        /// <summary>
        /// Retrieves the internally tracked buffer value.
        /// </summary>
        /// <param name="deviceManager">The rendering device manager.</param>
        /// <param name="vertexBinding">The corresponding vertex binding.</param>
        public void GetVertexBinding(RenderDeviceManager deviceManager, out VertexBufferBinding vertexBinding)
        {
            // Initialized can already be true from a direct GetBuffer call that built no binding,
            // so the cached binding's buffer is checked as well.
            if (Initialized && VertexBinding.Buffer != null)
            {
                vertexBinding = VertexBinding;
                return;
            }

            Buffer buffer;
            GetBuffer(deviceManager, out buffer);
            VertexBinding = new VertexBufferBinding(buffer, VertexStride, 0);
            vertexBinding = VertexBinding;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }

    public class IndexBufferPackage : BufferPackage
    {
        private IndexBufferPackage(Func<BufferPackage, RenderDeviceManager, Buffer> createBufferFunc, int indexCount)
            : base(createBufferFunc, indexCount)
        {

        }

        public static IndexBufferPackage Create<T>(T[] data) where T : struct
        {
            return Create(data, ResourceUsage.Immutable, CpuAccessFlags.None);
        }

        public static IndexBufferPackage Create<T>(T[] data, ResourceUsage usageFlags, CpuAccessFlags accessFlags) where T : struct
        {
            return new IndexBufferPackage((me, deviceManager) => Buffer.Create(deviceManager.Device3D, BindFlags.IndexBuffer, data, 0, usageFlags, accessFlags, ResourceOptionFlags.None, 0), data.Length);
        }
    }
}
