// Stand-in for SharpDX 4 (not the real library): the Direct3D11 device, its views and the objects it creates.
// State lives on the identity's root Device; Device1 and the DXGI views read it through Root.
using SharpDX.Direct3D;

namespace SharpDX.Direct3D11
{
    public class Device : ComObject
    {
        private DeviceContext _immediateContext;
        private FeatureLevel _featureLevel;
        private DeviceCreationFlags _creationFlags;
        private Result _removedReason = Result.Ok;

        public Device(DriverType driverType) : this(driverType, DeviceCreationFlags.None)
        {
        }

        public Device(DriverType driverType, DeviceCreationFlags flags)
        {
            _featureLevel = FeatureLevel.Level_11_1;
            _creationFlags = flags;
            _immediateContext = new DeviceContext(this);
        }

        protected Device()
        {
        }

        private Device RootDevice => (Device)Root;

        public DeviceContext ImmediateContext => RootDevice._immediateContext;

        public FeatureLevel FeatureLevel => RootDevice._featureLevel;

        public DeviceCreationFlags CreationFlags => RootDevice._creationFlags;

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
        protected Device1()
        {
        }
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
        private readonly BlendStateDescription _description;

        public BlendState(Device device, BlendStateDescription description) : base(device)
        {
            _description = description.Clone();
        }

        public BlendStateDescription Description => _description.Clone();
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
            Description = description;
        }

        public RasterizerStateDescription Description { get; }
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
            Bytecode = shaderBytecode;
            Elements = (InputElement[])elements.Clone();
        }

        /// <summary>Stand-in member: the vertex shader signature bytecode given.</summary>
        public byte[] Bytecode { get; }

        /// <summary>Stand-in member: the input elements given.</summary>
        public InputElement[] Elements { get; }
    }
}
