// Stand-in for SharpDX 4 (not the real library): the pipeline stages of a device context; each keeps what is bound
// to it, which the context copies into a DrawRecord at every draw call.
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D11
{
    public class InputAssemblerStage
    {
        internal readonly VertexBufferBinding[] VertexBuffers = new VertexBufferBinding[32];
        internal Buffer IndexBuffer;

        public PrimitiveTopology PrimitiveTopology { get; set; }

        public InputLayout InputLayout { get; set; }

        public void SetVertexBuffers(int firstSlot, VertexBufferBinding vertexBufferBinding)
        {
            VertexBuffers[firstSlot] = vertexBufferBinding;
        }

        /// <summary>
        /// Format and offset are ignored in this stub, unlike SharpDX, which binds the index buffer
        /// with both.
        /// </summary>
        public void SetIndexBuffer(Buffer indexBufferRef, Format format, int offset)
        {
            IndexBuffer = indexBufferRef;
        }
    }

    public abstract class CommonShaderStage
    {
        internal readonly Buffer[] ConstantBuffers = new Buffer[14];
        internal readonly ShaderResourceView[] ShaderResources = new ShaderResourceView[128];
        internal readonly SamplerState[] Samplers = new SamplerState[16];

        public void SetConstantBuffer(int slot, Buffer constantBuffer)
        {
            ConstantBuffers[slot] = constantBuffer;
        }

        public void SetShaderResource(int slot, ShaderResourceView resourceView)
        {
            ShaderResources[slot] = resourceView;
        }

        public void SetSampler(int slot, SamplerState sampler)
        {
            Samplers[slot] = sampler;
        }
    }

    public class VertexShaderStage : CommonShaderStage
    {
        internal VertexShader Shader;

        public void Set(VertexShader vertexShader)
        {
            Shader = vertexShader;
        }
    }

    public class PixelShaderStage : CommonShaderStage
    {
        internal PixelShader Shader;

        public void Set(PixelShader pixelShader)
        {
            Shader = pixelShader;
        }
    }

    public class RasterizerStage
    {
        internal RawViewportF Viewport;

        public RasterizerState State { get; set; }

        public void SetViewport(RawViewportF viewport)
        {
            Viewport = viewport;
        }
    }

    public class OutputMergerStage
    {
        internal RenderTargetView RenderTargetView;
        internal BlendState BlendState;
        internal DepthStencilState DepthStencilState;

        public void SetBlendState(BlendState blendState)
        {
            BlendState = blendState;
        }

        /// <summary>
        /// The stencil reference is dropped in this stub, unlike SharpDX, which sets it along with
        /// the state.
        /// </summary>
        public void SetDepthStencilState(DepthStencilState depthStencilState, int stencilReference)
        {
            DepthStencilState = depthStencilState;
        }

        /// <summary>
        /// The depth-stencil view is dropped in this stub, unlike SharpDX, which binds it with the
        /// render target.
        /// </summary>
        public void SetTargets(DepthStencilView depthStencilView, RenderTargetView renderTargetView)
        {
            RenderTargetView = renderTargetView;
        }
    }
}
