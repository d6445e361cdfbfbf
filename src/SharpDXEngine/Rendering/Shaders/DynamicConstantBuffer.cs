/*
 * Keeps one Direct3D constant buffer holding a copy of struct T and overwrites it from the CPU on
 * each update; the buffer is created on the first UpdateValue call from the render context's
 * device, so no device is needed at construction.
 */
using Torrarex.Win10.Core.Utils;
using Torrarex.SharpDXEngine.Rendering.Core;
using SharpDX;
using SharpDX.Direct3D11;
namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    public class DynamicConstantBuffer<T> : FinalizerDisposableComponent where T : struct
    {
        private readonly int _dataSize;

        public Buffer Buffer { get; private set; }

        public DynamicConstantBuffer()
        {
            _dataSize = (Utilities.SizeOf<T>());
        }

		public void UpdateValue(ref T value, RenderContext context)
		{
			if (Buffer == null && _dataSize >= 16)
				Buffer = ToDispose<Buffer>(new Buffer(context.Devices.Device3D, _dataSize, ResourceUsage.Dynamic, BindFlags.ConstantBuffer, CpuAccessFlags.Write, ResourceOptionFlags.None, 0));

			DataStream stream;
			// WriteDiscard hands back fresh memory with none of the earlier contents, so the whole
			// struct is rewritten on every call.
			context.Devices.Context3D.MapSubresource(Buffer, 0, MapMode.WriteDiscard, MapFlags.None, out stream);

			stream.Position = 0; // For some reason this always has to be done?
			stream.Write(value);

			context.Devices.Context3D.UnmapSubresource(Buffer, 0);
			stream.Dispose();
		}
    }
}
