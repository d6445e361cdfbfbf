// Stand-in for SharpDX 4 (not the real library): SharpDX.Direct3D11 enums with the real numeric values
// (CullMode None=1/Front=2/Back=3 is indexed by the rasterizer provider).
using System;

namespace SharpDX.Direct3D11
{
    [Flags]
    public enum BindFlags
    {
        None = 0,
        VertexBuffer = 1,
        IndexBuffer = 2,
        ConstantBuffer = 4,
        ShaderResource = 8,
        StreamOutput = 16,
        RenderTarget = 32,
        DepthStencil = 64,
        UnorderedAccess = 128
    }

    public enum BlendOperation
    {
        Add = 1,
        Subtract = 2,
        ReverseSubtract = 3,
        Minimum = 4,
        Maximum = 5
    }

    public enum BlendOption
    {
        Zero = 1,
        One = 2,
        SourceColor = 3,
        InverseSourceColor = 4,
        SourceAlpha = 5,
        InverseSourceAlpha = 6,
        DestinationAlpha = 7,
        InverseDestinationAlpha = 8,
        DestinationColor = 9,
        InverseDestinationColor = 10
    }

    [Flags]
    public enum ColorWriteMaskFlags
    {
        None = 0,
        Red = 1,
        Green = 2,
        Blue = 4,
        Alpha = 8,
        All = 15
    }

    public enum Comparison
    {
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8
    }

    [Flags]
    public enum CpuAccessFlags
    {
        None = 0,
        Write = 0x10000,
        Read = 0x20000
    }

    public enum CullMode
    {
        None = 1,
        Front = 2,
        Back = 3
    }

    [Flags]
    public enum DepthStencilClearFlags
    {
        None = 0,
        Depth = 1,
        Stencil = 2
    }

    public enum DepthStencilViewDimension
    {
        Unknown = 0,
        Texture1D = 1,
        Texture1DArray = 2,
        Texture2D = 3,
        Texture2DArray = 4
    }

    public enum DepthWriteMask
    {
        Zero = 0,
        All = 1
    }

    [Flags]
    public enum DeviceCreationFlags
    {
        None = 0,
        SingleThreaded = 1,
        Debug = 2,
        BgraSupport = 32
    }

    public enum FillMode
    {
        Wireframe = 2,
        Solid = 3
    }

    public enum Filter
    {
        MinMagMipPoint = 0,
        MinMagLinearMipPoint = 0x14,
        MinMagMipLinear = 0x15,
        Anisotropic = 0x55
    }

    public enum InputClassification
    {
        PerVertexData = 0,
        PerInstanceData = 1
    }

    [Flags]
    public enum MapFlags
    {
        None = 0,
        DoNotWait = 0x100000
    }

    public enum MapMode
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3,
        WriteDiscard = 4,
        WriteNoOverwrite = 5
    }

    [Flags]
    public enum ResourceOptionFlags
    {
        None = 0,
        GenerateMipMaps = 1,
        Shared = 2,
        TextureCube = 4
    }

    public enum ResourceUsage
    {
        Default = 0,
        Immutable = 1,
        Dynamic = 2,
        Staging = 3
    }

    public enum StencilOperation
    {
        Keep = 1,
        Zero = 2,
        Replace = 3,
        IncrementAndClamp = 4,
        DecrementAndClamp = 5,
        Invert = 6,
        Increment = 7,
        Decrement = 8
    }

    public enum TextureAddressMode
    {
        Wrap = 1,
        Mirror = 2,
        Clamp = 3,
        Border = 4,
        MirrorOnce = 5
    }
}
