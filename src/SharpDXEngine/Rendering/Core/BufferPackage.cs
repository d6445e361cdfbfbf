using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace Torrarex.SharpDXEngine.Rendering.Core
{
    /// <summary>
    /// Objeto genérico que almacena los tipos de Buffer relacionados con la geometría.
    /// </summary>
    public abstract class BufferPackage : IDisposable
    {
        private Func<BufferPackage, RenderDeviceManager, Buffer> CreateBufferFunc;
        private Buffer Buffer;
        protected bool Initialized { get; private set; }

        public int BufferCount { get; private set; }

        protected BufferPackage(Func<BufferPackage, RenderDeviceManager, Buffer> createBufferFunc, int bufferCount)
        {
            Initialized = false;
            CreateBufferFunc = createBufferFunc;
            BufferCount = bufferCount;
        }

        /// <summary>
        /// Retrieves the internally tracked buffer value.
        /// </summary>
        /// <param name="deviceManager">The rendering device manager.</param>
        /// <param name="buffer">The created buffer of T.</param>
        public void GetBuffer(RenderDeviceManager deviceManager, out Buffer buffer)
        {
            if (Initialized)
            {
                buffer = Buffer;
                return;
            }

            Buffer = CreateBufferFunc(this, deviceManager);
            CreateBufferFunc = null;
            buffer = Buffer;
            Initialized = true;
        }

        public virtual void Dispose()
        {
            if (Buffer != null)
            {
                Buffer.Dispose();
                Buffer = null;
            }
            CreateBufferFunc = null;
        }
    }
}
