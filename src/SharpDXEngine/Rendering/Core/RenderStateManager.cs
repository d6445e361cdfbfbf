/*
 * Collects Direct3D 11 pipeline state in plain properties and slot arrays, and nothing reaches the
 * device until Apply writes it all to the device manager's context. Callers such as SpriteBatch
 * set what they need and call Apply right before drawing. State left by an earlier caller carries
 * over unless it is overwritten. Most state is bound again on every Apply, but the render target
 * and shader resource views are bound only when they were set since the last Apply. Blend,
 * depth-stencil, sampler and rasterizer objects come from the providers, looked up by the current
 * enum values.
 */
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.RenderTargets;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using CullMode = Torrarex.GameEngine.Rendering.CullMode;
using Format = SharpDX.DXGI.Format;
using PixelShader = SharpDX.Direct3D11.PixelShader;
using VertexShader = SharpDX.Direct3D11.VertexShader;

namespace Torrarex.SharpDXEngine.Rendering.Core
{
    /// <summary>
    /// Caches the pipeline state that renderers, materials and effects ask for, and pushes it to the device context on Apply.
    /// </summary>
    public class RenderStateManager
    {
        /// <summary>
        /// Number of constant buffer and shader resource slots tracked per stage. A slot passed to
        /// SetConstantBuffer or SetShaderResourceView must be 0 to 3, or the array access throws.
        /// </summary>
        private const int SlotCount = 4;

        private readonly RenderObjectProviders _providers;
        private readonly Buffer[] _vertexConstantBuffers = new Buffer[SlotCount];
        private readonly Buffer[] _pixelConstantBuffers = new Buffer[SlotCount];
        private readonly ShaderResourceView[] _shaderResourceViews = new ShaderResourceView[SlotCount];
        /// <summary>
        /// Marks the views set since the last Apply. Apply binds only the marked slots and then
        /// unmarks all of them.
        /// </summary>
        private readonly bool[] _shaderResourceViewsPending = new bool[SlotCount];
        private RenderTarget _renderTarget;
        private bool _renderTargetPending;

        /// <summary>
        /// The target drawn into. The manager only gets the devices in Apply, so the target is bound there, before the next draw.
        /// </summary>
        public RenderTarget RenderTarget
        {
            get { return _renderTarget; }
            set
            {
                _renderTarget = value;
                // Assigning null clears the pending flag, so Apply leaves whatever target the
                // context already has.
                _renderTargetPending = value != null;
            }
        }

        public VertexShader VertexShader { get; set; }

        public PixelShader PixelShader { get; set; }

        public InputLayout InputLayout { get; set; }

        public VertexBufferBinding VertexBuffer { get; set; }

        /// <summary>
        /// Index buffer of ushort indices.
        /// </summary>
        public Buffer IndexBuffer { get; set; }

        public PrimitiveTopology PrimitiveTopology { get; set; }

        public BlendMode BlendMode { get; set; }

        public bool ColorWriteEnabled { get; set; }

        public CullMode CullMode { get; set; }

        public DepthBufferUsage DepthBufferMode { get; set; }

        public StencilBufferWrite StencilBufferWriteMode { get; set; }

        public StencilBufferTest StencilBufferTestMode { get; set; }

        public byte StencilBufferReference { get; set; }

        public TextureSamplerAddressMode TextureAddressMode { get; set; }

        public TextureSamplerSmoothingMode TextureSmoothingMode { get; set; }

        /// <summary>
        /// Defaults are colour writes on, back faces culled, and depth both read and written. The
        /// other enum properties start at their zero values.
        /// </summary>
        public RenderStateManager(RenderObjectProviders providers)
        {
            _providers = providers;
            ColorWriteEnabled = true;
            CullMode = CullMode.Back;
            DepthBufferMode = DepthBufferUsage.ReadWrite;
        }

        /// <summary>
        /// The binding is a flag set: a value with both stage flags stores the buffer in both
        /// arrays for this slot.
        /// </summary>
        public void SetConstantBuffer(int slot, ConstantBufferBinding binding, Buffer buffer)
        {
            if ((binding & ConstantBufferBinding.VertexShader) != 0)
                _vertexConstantBuffers[slot] = buffer;
            if ((binding & ConstantBufferBinding.PixelShader) != 0)
                _pixelConstantBuffers[slot] = buffer;
        }

        /// <summary>
        /// Bound on the next Apply only: a view cleared on the context since then (the GUI's own target) is not bound again.
        /// </summary>
        public void SetShaderResourceView(int slot, ShaderResourceView view)
        {
            _shaderResourceViews[slot] = view;
            _shaderResourceViewsPending[slot] = true;
        }

        public void Apply(RenderDeviceManager devices)
        {
            var context = devices.Context3D;

            if (_renderTargetPending)
            {
                _renderTarget.Set(devices);
                _renderTargetPending = false;
            }

            context.InputAssembler.PrimitiveTopology = PrimitiveTopology;
            context.InputAssembler.InputLayout = InputLayout;
            context.InputAssembler.SetVertexBuffers(0, VertexBuffer);
            // Indices are read as 16-bit unsigned values from the start of the buffer, which
            // matches the ushort index buffers.
            context.InputAssembler.SetIndexBuffer(IndexBuffer, Format.R16_UInt, 0);

            context.VertexShader.Set(VertexShader);
            context.PixelShader.Set(PixelShader);
            // Every slot is rebound each time, so a null entry in a constant buffer array unbinds
            // whatever that slot held before.
            for (var slot = 0; slot < SlotCount; slot++)
            {
                context.VertexShader.SetConstantBuffer(slot, _vertexConstantBuffers[slot]);
                context.PixelShader.SetConstantBuffer(slot, _pixelConstantBuffers[slot]);
                if (_shaderResourceViewsPending[slot])
                    context.PixelShader.SetShaderResource(slot, _shaderResourceViews[slot]);
                _shaderResourceViewsPending[slot] = false;
            }
            context.PixelShader.SetSampler(0, _providers.SamplerStateProvider.GetState(TextureAddressMode, TextureSmoothingMode));

            // None and Opaque both map to NoBlend, and any other mode is looked up as it is. With
            // colour writes off, NoColorWrite replaces whatever BlendMode holds.
            var blendMode = BlendMode == BlendMode.None || BlendMode == BlendMode.Opaque ? BlendMode.NoBlend : BlendMode;
            context.OutputMerger.SetBlendState(_providers.BlendStateProvider.GetState(ColorWriteEnabled ? blendMode : BlendMode.NoColorWrite));
            context.OutputMerger.SetDepthStencilState(_providers.DepthStencilStateProvider.GetState(DepthBufferMode, StencilBufferWriteMode, StencilBufferTestMode), StencilBufferReference);
            context.Rasterizer.State = _providers.RasterizerStateProvider.GetState(CullMode);
        }
    }
}
