// Stand-in for SharpDX 4 (not the real library): the Direct3D11 device, its views and the objects it creates.
// State lives on the identity's root Device; Device1 and the DXGI views read it through Root.
using SharpDX.Direct3D;

namespace SharpDX.Direct3D11
{
    public class Device : ComObject
    {
        private DeviceContext _immediateContext;
        private Result _removedReason;

        public Device(DriverType driverType, DeviceCreationFlags flags)
        {
            _immediateContext = new DeviceContext(this);
        }

        protected Device()
        {
        }

        private Device RootDevice => (Device)Root;

        public DeviceContext ImmediateContext => RootDevice._immediateContext;

        public FeatureLevel FeatureLevel => FeatureLevel.Level_11_1;

        /// <summary>Result.Ok until the host's part calls <see cref="MarkRemoved"/>.</summary>
        public Result DeviceRemovedReason => RootDevice._removedReason;

        /// <summary>Stand-in member (the host's part): the device is lost with this reason (e.g. DXGI ResultCode.DeviceRemoved);
        /// afterwards Present on its swap chains throws SharpDXException(reason).</summary>
        public void MarkRemoved(Result reason)
        {
            RootDevice._removedReason = reason;
        }
    }

    public class Device1 : Device
    {
    }

    public class DeviceChild : ComObject
    {
        private Device _device;

        protected DeviceChild()
        {
        }

        protected DeviceChild(Device device)
        {
            _device = device;
        }

        public Device Device => ((DeviceChild)Root)._device;
    }

    public class BlendState : DeviceChild
    {
        public BlendState(Device device, BlendStateDescription description) : base(device)
        {
            Description = description.Clone();
        }

        public BlendStateDescription Description { get; }
    }

    public class DepthStencilState : DeviceChild
    {
        public DepthStencilState(Device device, DepthStencilStateDescription description) : base(device)
        {
            Description = description;
        }

        public DepthStencilStateDescription Description { get; }
    }

    public class RasterizerState : DeviceChild
    {
        public RasterizerState(Device device, RasterizerStateDescription description) : base(device)
        {
        }
    }

    public class SamplerState : DeviceChild
    {
        public SamplerState(Device device, SamplerStateDescription description) : base(device)
        {
            Description = description;
        }

        public SamplerStateDescription Description { get; }
    }

    /// <summary>Keeps the bytecode as given; no shader runs.</summary>
    public class VertexShader : DeviceChild
    {
        public VertexShader(Device device, byte[] shaderBytecode) : base(device)
        {
            Bytecode = shaderBytecode;
        }

        /// <summary>Stand-in member: the bytecode the shader was created from.</summary>
        public byte[] Bytecode { get; }
    }

    /// <summary>Keeps the bytecode as given; no shader runs.</summary>
    public class PixelShader : DeviceChild
    {
        public PixelShader(Device device, byte[] shaderBytecode) : base(device)
        {
            Bytecode = shaderBytecode;
        }

        /// <summary>Stand-in member: the bytecode the shader was created from.</summary>
        public byte[] Bytecode { get; }
    }

    public class InputLayout : DeviceChild
    {
        public InputLayout(Device device, byte[] shaderBytecode, InputElement[] elements) : base(device)
        {
        }
    }
}
