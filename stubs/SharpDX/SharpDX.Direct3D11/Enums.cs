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
        RenderTarget = 32,
        DepthStencil = 64
    }

    public enum BlendOperation
    {
        Add = 1,
        ReverseSubtract = 3,
        Maximum = 5
    }

    public enum BlendOption
    {
        One = 2,
        SourceAlpha = 5,
        InverseSourceAlpha = 6
    }

    [Flags]
    public enum ColorWriteMaskFlags
    {
        None = 0,
        All = 15
    }

    /// <summary>
    /// LessEqual (4) and GreaterEqual (7) are not defined in this stub, unlike SharpDX, which has
    /// all eight comparisons.
    /// </summary>
    public enum Comparison
    {
        Never = 1,
        Less = 2,
        Equal = 3,
        Greater = 5,
        NotEqual = 6,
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
        Texture2D = 3
    }

    public enum DepthWriteMask
    {
        Zero = 0,
        All = 1
    }

    [Flags]
    public enum DeviceCreationFlags
    {
        BgraSupport = 32
    }

    /// <summary>
    /// Only Solid is defined in this stub; SharpDX also has Wireframe with the value 2.
    /// </summary>
    public enum FillMode
    {
        Solid = 3
    }

    public enum Filter
    {
        MinMagMipPoint = 0,
        MinMagLinearMipPoint = 0x14,
        MinMagMipLinear = 0x15,
        Anisotropic = 0x55
    }

    [Flags]
    public enum MapFlags
    {
        None = 0
    }

    public enum MapMode
    {
        Read = 1,
        WriteDiscard = 4,
        WriteNoOverwrite = 5
    }

    [Flags]
    public enum ResourceOptionFlags
    {
        None = 0,
        GenerateMipMaps = 1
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
        IncrementAndClamp = 4,
        DecrementAndClamp = 5,
        Invert = 6
    }

    public enum TextureAddressMode
    {
        Wrap = 1,
        Mirror = 2,
        Clamp = 3,
        Border = 4
    }
}
