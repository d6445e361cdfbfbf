/*
 * Buffers sprites as quads whose corners are transformed on the CPU into a vertex array, then
 * copies each batch into a dynamic geometry and issues one indexed draw per batch. Begin stores
 * the render state. On first use only, it also sizes the array and geometry from MaxBatchSize and
 * fetches the effect. Draw fills one quad's vertices. Flush runs from Draw on a texture change or
 * a full array, and from End; it pushes the state into the context's RenderStateManager and draws.
 * Calls go Begin, any number of Draw, then End.
 */
using System;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Geometry;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.SharpDXEngine.Rendering.Shaders.Builtin;
using Torrarex.SharpDXEngine.Rendering.Textures;
using Torrarex.SharpDXEngine.Rendering.Vertices;
using Torrarex.Win10.Core.Utils;
using InputLayout = SharpDX.Direct3D11.InputLayout;
using ShaderResourceView = SharpDX.Direct3D11.ShaderResourceView;

namespace Torrarex.SharpDXEngine.Rendering.Core
{
    /// <summary>
    /// Draws 2D sprites sharing one state in as few draw calls as possible: each sprite is the unit quad transformed
    /// on the CPU into SpriteBatchBufferGeometry, drawn with SpriteBatchEffect. A batch is drawn when the texture
    /// changes, when it holds SpriteBatchController.MaxBatchSize sprites, and at End.
    /// </summary>
    public class SpriteBatch : DisposableComponent
    {
        private SpriteBatchBufferGeometry _geometry;
        private VertexSpriteBatch[] _vertices;
        private int _quadCount;
        private ShaderResourceView _texture;
        private SpriteBatchEffect _effect;
        private InputLayout _inputLayout;

        public DepthBufferUsage DepthMode { get; private set; }

        public CullMode CullMode { get; private set; }

        public BlendMode BlendMode { get; private set; }

        public byte StencilBufferReference { get; private set; }

        public StencilBufferTest StencilBufferTest { get; private set; }

        public StencilBufferWrite StencilBufferWrite { get; private set; }

        public bool ColorWriteEnabled { get; private set; }

        public TextureSamplerAddressMode TexAddressMode { get; private set; }

        public TextureSamplerSmoothingMode TexSmoothingMode { get; private set; }

        public void Begin(RenderContext context, DepthBufferUsage depthMode, CullMode cullMode, BlendMode blendMode, byte stencilBufferReference,
            StencilBufferTest stencilBufferTest, StencilBufferWrite stencilBufferWrite, bool colorWriteEnabled,
            TextureSamplerAddressMode texAddressMode, TextureSamplerSmoothingMode texSmoothingMode)
        {
            DepthMode = depthMode;
            CullMode = cullMode;
            BlendMode = blendMode;
            StencilBufferReference = stencilBufferReference;
            StencilBufferTest = stencilBufferTest;
            StencilBufferWrite = stencilBufferWrite;
            ColorWriteEnabled = colorWriteEnabled;
            TexAddressMode = texAddressMode;
            TexSmoothingMode = texSmoothingMode;

            // Allocation happens only once, and MaxBatchSize is read only here, so a later change
            // does not resize the array or the geometry. Load may not finish at once, which is why
            // Flush checks IsLoaded.
            if (_geometry == null)
            {
                var maxQuads = context.SpriteBatch.MaxBatchSize;
                _geometry = ToDispose(new SpriteBatchBufferGeometry());
                _geometry.ResizeBuffer(maxQuads * QuadGeometryData.VerticesPerQuad, maxQuads * QuadGeometryData.IndicesPerQuad);
                _vertices = new VertexSpriteBatch[maxQuads * QuadGeometryData.VerticesPerQuad];
                _effect = (SpriteBatchEffect)EngineManagers.ShaderProvider.GetObject(typeof(SpriteBatchEffect));
                if (!_effect.IsLoaded && !_effect.IsLoading)
                    _effect.Load(null);
            }

            // Clearing the texture makes the first Draw flush, which does nothing while the batch
            // is empty, and then take that Draw's texture.
            _quadCount = 0;
            _texture = null;
        }

        /// <summary>
        /// Adds a sprite: the unit quad moved by world, showing uvRect (normalised) of the texture, flipped as asked.
        /// Depth is added to the quad's Z so that the depth buffer keeps the drawing order of 2D nodes.
        /// </summary>
        public void Draw(RenderContext context, Texture2DResourcePackage texture, ref Matrix world, ref Rectangle uvRect, ref Color4 color,
            float depth, float brightness, float alphaThreshold, SpriteFlip flip)
        {
            // The array is full when quadCount times VerticesPerQuad equals its length, which
            // happens after MaxBatchSize quads; flushing then restarts the count at zero. A change
            // of shader resource view also flushes, because a batch binds one texture.
            if (texture.ShaderResourceView != _texture || _quadCount * QuadGeometryData.VerticesPerQuad == _vertices.Length)
            {
                Flush(context);
                _texture = texture.ShaderResourceView;
            }

            // The flip flags choose a set of corner UVs in SpriteUvs: offset 0 for no flip, 4 for
            // horizontal, 8 for vertical, or 12 for both.
            var uvOffset = 0;
            if ((flip & SpriteFlip.Horizontal) != 0)
                uvOffset += 4;
            if ((flip & SpriteFlip.Vertical) != 0)
                uvOffset += 8;

            var vertex = _quadCount * QuadGeometryData.VerticesPerQuad;
            for (var i = 0; i < QuadGeometryData.VerticesPerQuad; i++)
            {
                var corner = QuadGeometryData.VertexPositions[i];
                Vector3.TransformCoordinate(ref corner, ref world, out var position);
                position.Z += depth;

                var uv = QuadGeometryData.SpriteUvs[uvOffset + i];
                // The corner UV is mapped into uvRect. With uvRect (0.5, 0, 0.5, 1), a corner UV
                // of (1, 1) gives (1, 1) and a corner UV of (0, 0) gives (0.5, 0).
                var texCoord = new Vector2(uvRect.X + uv.X * uvRect.Width, uvRect.Y + uv.Y * uvRect.Height);
                _vertices[vertex + i].UpdateData(ref position, ref color, ref texCoord, brightness, alphaThreshold);
            }
            _quadCount++;
        }

        public void End(RenderContext context)
        {
            Flush(context);
        }

        private void Flush(RenderContext context)
        {
            var quadCount = _quadCount;
            _quadCount = 0;
            // The count is reset before this check, so sprites queued while the effect is still
            // loading are dropped rather than kept for the next flush.
            if (quadCount == 0 || !_effect.IsLoaded)
                return;

            var vertexCount = quadCount * QuadGeometryData.VerticesPerQuad;
            // Lock returns where in the geometry's vertex storage this batch goes. The batch is
            // copied there and uploaded on Unlock.
            _geometry.Lock(vertexCount, out var offset);
            Array.Copy(_vertices, 0, _geometry.VertexData, offset, vertexCount);
            _geometry.Unlock(context.Devices);

            var vertexShader = _effect.GetVertexShader(ShaderTechnique.Default);
            // The input layout is built only once, from the default technique's vertex shader
            // bytecode, and is released together with the batch.
            if (_inputLayout == null)
                _inputLayout = ToDispose(new InputLayout(context.Devices.Device3D, vertexShader.Bytecode, VertexSpriteBatch.Desc.InputElements));

            // All of the state is written to the shared RenderStateManager on every flush. The
            // texture goes into pixel shader slot 0, and the 2D per-frame constants go into the
            // vertex shader's PerFrame slot.
            var state = context.State;
            state.VertexShader = vertexShader.VertexShader;
            state.PixelShader = _effect.GetPixelShader(ShaderTechnique.Default).PixelShader;
            state.SetConstantBuffer((int)ConstantBufferIndex.PerFrame, ConstantBufferBinding.VertexShader, context.ConstantBufferPerFrame2D.Buffer);
            state.SetShaderResourceView(0, _texture);
            state.InputLayout = _inputLayout;
            state.DepthBufferMode = DepthMode;
            state.CullMode = CullMode;
            state.BlendMode = BlendMode;
            state.StencilBufferReference = StencilBufferReference;
            state.StencilBufferTestMode = StencilBufferTest;
            state.StencilBufferWriteMode = StencilBufferWrite;
            state.ColorWriteEnabled = ColorWriteEnabled;
            state.TextureAddressMode = TexAddressMode;
            state.TextureSmoothingMode = TexSmoothingMode;
            _geometry.PreDraw(context);
            state.Apply(context.Devices);

            // The first index follows the vertex offset in whole quads. For example, with 4
            // vertices and 6 indices per quad, offset 8 is quad 2 and starts at index 12.
            _geometry.DrawIndices(context, quadCount * QuadGeometryData.IndicesPerQuad, offset / QuadGeometryData.VerticesPerQuad * QuadGeometryData.IndicesPerQuad, 0);
        }
    }
}
