// Stand-in for SharpDX 4 (not the real library): SharpDX.Direct3D11 description structs (fields as in the real library).
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D11
{
    public struct Texture2DDescription
    {
        public int Width;
        public int Height;
        public int MipLevels;
        public int ArraySize;
        public Format Format;
        public SampleDescription SampleDescription;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CpuAccessFlags;
        public ResourceOptionFlags OptionFlags;
    }

    public struct RenderTargetBlendDescription
    {
        public RawBool IsBlendEnabled;
        public BlendOption SourceBlend;
        public BlendOption DestinationBlend;
        public BlendOperation BlendOperation;
        public BlendOption SourceAlphaBlend;
        public BlendOption DestinationAlphaBlend;
        public BlendOperation AlphaBlendOperation;
        public ColorWriteMaskFlags RenderTargetWriteMask;
    }

    /// <summary>
    /// Lacks AlphaToCoverageEnable and IndependentBlendEnable in this stub, unlike SharpDX, whose
    /// description carries both flags beside the eight render target blends.
    /// </summary>
    public struct BlendStateDescription
    {
        private RenderTargetBlendDescription[] _renderTarget;

        /// <summary>Eight render target blends, allocated on first read (as in the real library).</summary>
        public RenderTargetBlendDescription[] RenderTarget => _renderTarget ?? (_renderTarget = new RenderTargetBlendDescription[8]);

        internal BlendStateDescription Clone()
        {
            var copy = this;
            copy._renderTarget = (RenderTargetBlendDescription[])RenderTarget.Clone();
            return copy;
        }
    }

    public struct DepthStencilOperationDescription
    {
        public StencilOperation FailOperation;
        public StencilOperation DepthFailOperation;
        public StencilOperation PassOperation;
        public Comparison Comparison;
    }

    public struct DepthStencilStateDescription
    {
        public RawBool IsDepthEnabled;
        public DepthWriteMask DepthWriteMask;
        public Comparison DepthComparison;
        public RawBool IsStencilEnabled;
        public byte StencilReadMask;
        public byte StencilWriteMask;
        public DepthStencilOperationDescription FrontFace;
        public DepthStencilOperationDescription BackFace;
    }

    /// <summary>
    /// Only Dimension is kept in this stub; the SharpDX struct also has Format, Flags and the
    /// per-dimension union that picks the mip and array slices.
    /// </summary>
    public struct DepthStencilViewDescription
    {
        public DepthStencilViewDimension Dimension;
    }

    public struct RasterizerStateDescription
    {
        public FillMode FillMode;
        public CullMode CullMode;
        public RawBool IsFrontCounterClockwise;
        public int DepthBias;
        public float DepthBiasClamp;
        public float SlopeScaledDepthBias;
        public RawBool IsDepthClipEnabled;
        public RawBool IsScissorEnabled;
        public RawBool IsMultisampleEnabled;
        public RawBool IsAntialiasedLineEnabled;
    }

    public struct SamplerStateDescription
    {
        public Filter Filter;
        public TextureAddressMode AddressU;
        public TextureAddressMode AddressV;
        public TextureAddressMode AddressW;
        public float MipLodBias;
        public int MaximumAnisotropy;
        public Comparison ComparisonFunction;
        public RawColor4 BorderColor;
        public float MinimumLod;
        public float MaximumLod;
    }

    /// <summary>
    /// Has no Classification or InstanceDataStepRate fields in this stub, unlike SharpDX, where
    /// this five-argument constructor sets per-vertex data with a step rate of 0.
    /// </summary>
    public struct InputElement
    {
        public string SemanticName;
        public int SemanticIndex;
        public Format Format;
        public int AlignedByteOffset;
        public int Slot;

        public InputElement(string name, int index, Format format, int offset, int slot)
        {
            SemanticName = name;
            SemanticIndex = index;
            Format = format;
            AlignedByteOffset = offset;
            Slot = slot;
        }
    }

    public struct VertexBufferBinding
    {
        public Buffer Buffer;
        public int Stride;
        public int Offset;

        public VertexBufferBinding(Buffer buffer, int stride, int offset)
        {
            Buffer = buffer;
            Stride = stride;
            Offset = offset;
        }
    }
}
