// Stand-in for SharpDX 4 (not the real library): the pipeline stages of a device context; each keeps what is bound
// to it, which the context copies into a DrawRecord at every draw call.
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D11
{
    public class InputAssemblerStage : CppObject
    {
        internal readonly VertexBufferBinding[] VertexBuffers = new VertexBufferBinding[32];
        internal Buffer IndexBuffer;
        internal Format IndexFormat;
        internal int IndexOffset;

        internal InputAssemblerStage()
        {
        }

        public PrimitiveTopology PrimitiveTopology { get; set; }

        public InputLayout InputLayout { get; set; }

        public void SetVertexBuffers(int firstSlot, VertexBufferBinding vertexBufferBinding)
        {
            VertexBuffers[firstSlot] = vertexBufferBinding;
        }

        public void SetVertexBuffers(int firstSlot, params VertexBufferBinding[] vertexBufferBindings)
        {
            vertexBufferBindings.CopyTo(VertexBuffers, firstSlot);
        }

        public void SetIndexBuffer(Buffer indexBufferRef, Format format, int offset)
        {
            IndexBuffer = indexBufferRef;
            IndexFormat = format;
            IndexOffset = offset;
        }
    }

    public abstract class CommonShaderStage : CppObject
    {
        internal readonly Buffer[] ConstantBuffers = new Buffer[14];
        internal readonly ShaderResourceView[] ShaderResources = new ShaderResourceView[128];
        internal readonly SamplerState[] Samplers = new SamplerState[16];

        internal CommonShaderStage()
        {
        }

        public void SetConstantBuffer(int slot, Buffer constantBuffer)
        {
            ConstantBuffers[slot] = constantBuffer;
        }

        public void SetConstantBuffers(int startSlot, params Buffer[] constantBuffers)
        {
            constantBuffers.CopyTo(ConstantBuffers, startSlot);
        }

        public void SetShaderResource(int slot, ShaderResourceView resourceView)
        {
            ShaderResources[slot] = resourceView;
        }

        public void SetShaderResources(int startSlot, params ShaderResourceView[] resourceViews)
        {
            resourceViews.CopyTo(ShaderResources, startSlot);
        }

        public void SetSampler(int slot, SamplerState sampler)
        {
            Samplers[slot] = sampler;
        }

        public void SetSamplers(int startSlot, params SamplerState[] samplers)
        {
            samplers.CopyTo(Samplers, startSlot);
        }
    }

    public class VertexShaderStage : CommonShaderStage
    {
        internal VertexShader Shader;

        internal VertexShaderStage()
        {
        }

        public void Set(VertexShader vertexShader)
        {
            Shader = vertexShader;
        }

        public VertexShader Get() => Shader;
    }

    public class PixelShaderStage : CommonShaderStage
    {
        internal PixelShader Shader;

        internal PixelShaderStage()
        {
        }

        public void Set(PixelShader pixelShader)
        {
            Shader = pixelShader;
        }

        public PixelShader Get() => Shader;
    }

    public class RasterizerStage : CppObject
    {
        internal RawViewportF Viewport;

        internal RasterizerStage()
        {
        }

        public RasterizerState State { get; set; }

        public void SetViewport(RawViewportF viewport)
        {
            Viewport = viewport;
        }

        public void SetViewport(float x, float y, float width, float height, float minZ = 0f, float maxZ = 1f)
        {
            Viewport = new RawViewportF { X = x, Y = y, Width = width, Height = height, MinDepth = minZ, MaxDepth = maxZ };
        }
    }

    public class OutputMergerStage : CppObject
    {
        internal RenderTargetView RenderTargetView;
        internal DepthStencilView DepthStencilView;

        internal OutputMergerStage()
        {
        }

        public BlendState BlendState { get; set; }

        public RawColor4 BlendFactor { get; set; }

        public DepthStencilState DepthStencilState { get; set; }

        public int DepthStencilReference { get; set; }

        public void SetBlendState(BlendState blendState, RawColor4? blendFactor = null, int multiSampleMask = -1)
        {
            BlendState = blendState;
            BlendFactor = blendFactor ?? new RawColor4(1f, 1f, 1f, 1f);
        }

        public void SetDepthStencilState(DepthStencilState depthStencilState, int stencilReference = 0)
        {
            DepthStencilState = depthStencilState;
            DepthStencilReference = stencilReference;
        }

        public void SetTargets(RenderTargetView renderTargetView)
        {
            SetTargets(null, renderTargetView);
        }

        public void SetTargets(DepthStencilView depthStencilView, RenderTargetView renderTargetView)
        {
            DepthStencilView = depthStencilView;
            RenderTargetView = renderTargetView;
        }
    }
}
