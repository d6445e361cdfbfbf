/*
 * Holds compiled shader bytecode and the Direct3D shader object built from it, and rebuilds that
 * object whenever the device manager reports a device change. The constructor subscribes to
 * DeviceChange and creates only the shader that matches the given type, leaving the other field
 * null. DisposeInternal unsubscribes and releases the shader.
 */
using Torrarex.GameEngine.Rendering;
using Torrarex.Win10.Core.Utils;
using Torrarex.Win10.Core.Storage;
using Torrarex.Win10.Core.Storage.Obsolete;
using Torrarex.SharpDXEngine.Rendering.Core;
using SharpDX;
using SharpDX.Direct3D11;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    public class ShaderResourcePackage : FinalizerDisposableComponent
    {
        /// <summary>
        /// The bytecode is kept after creation so the shader can be recreated on a new device.
        /// </summary>
        public byte[] Bytecode;
        public PixelShader PixelShader;
        public VertexShader VertexShader;
        
        private RenderDeviceManager _deviceManager;
        private readonly ShaderResourceType _type;
        private string _id;
        
        public enum ShaderResourceType
        {
            PixelShader,
            VertexShader
        }
        
        public ShaderResourcePackage(string id, RenderDeviceManager deviceManager, byte[] bytecodeContents, ShaderResourceType type)
        {
            _type = type;
            _id = id;
            _deviceManager = deviceManager;
            Bytecode = bytecodeContents;
            deviceManager.DeviceChange += OnDeviceChange;

            switch (type)
            {
                case ShaderResourceType.PixelShader:
                    PixelShader = new PixelShader(deviceManager.Device3D, Bytecode);
                    break;
                case ShaderResourceType.VertexShader:
                    VertexShader = new VertexShader(deviceManager.Device3D, Bytecode);
                    break;
            }
        }

		/// <summary>
		/// For a PixelShader package, this disposes the old pixel shader and builds a new one from
		/// the stored bytecode on the device carried by the event.
		/// </summary>
		private void OnDeviceChange(object sender, DeviceChangeEventArgs<Device1, DeviceContext1> deviceStatusEventArgs)
		{
			var device = deviceStatusEventArgs.Device;

			switch (_type)
			{
				case ShaderResourceType.PixelShader:
					PixelShader.Dispose();
					PixelShader = null;
					PixelShader = new PixelShader(device, Bytecode);
					break;
				case ShaderResourceType.VertexShader:
					VertexShader.Dispose();
					VertexShader = null;
					VertexShader = new VertexShader(device, Bytecode);
					break;
			}
		}

		protected override void DisposeInternal()
		{
			// Unsubscribing first means a later device change cannot recreate a shader on a
			// disposed package.
			_deviceManager.DeviceChange -= OnDeviceChange;
			_deviceManager = null;
			PixelShader?.Dispose();
			VertexShader?.Dispose();
			base.DisposeInternal();
		}
	}
}
