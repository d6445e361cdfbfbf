// Stand-in for SharpDX 4 (not the real library): the immediate context. It keeps the bound pipeline state in
// its stages, does the memory work of maps, copies and clears on the resources' arrays, and appends one
// DrawRecord per draw call (no rasterising, no shader execution). DeviceContext1 is a view of the same root.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D11
{
    public class DeviceContext : DeviceChild
    {
        private readonly InputAssemblerStage _inputAssembler = new InputAssemblerStage();
        private readonly VertexShaderStage _vertexShader = new VertexShaderStage();
        private readonly PixelShaderStage _pixelShader = new PixelShaderStage();
        private readonly RasterizerStage _rasterizer = new RasterizerStage();
        private readonly OutputMergerStage _outputMerger = new OutputMergerStage();
        private readonly List<DrawRecord> _drawRecords = new List<DrawRecord>();

        internal DeviceContext(Device device) : base(device)
        {
        }

        protected DeviceContext()
        {
        }

        private DeviceContext RootContext => (DeviceContext)Root;

        public InputAssemblerStage InputAssembler => RootContext._inputAssembler;

        public VertexShaderStage VertexShader => RootContext._vertexShader;

        public PixelShaderStage PixelShader => RootContext._pixelShader;

        public RasterizerStage Rasterizer => RootContext._rasterizer;

        public OutputMergerStage OutputMerger => RootContext._outputMerger;

        /// <summary>Stand-in member: one entry per draw call, in call order.</summary>
        public List<DrawRecord> DrawRecords => RootContext._drawRecords;

        public void Draw(int vertexCount, int startVertexLocation)
        {
            Record("Draw", vertexCount, startVertexLocation, 0, 0, 0);
        }

        public void DrawIndexed(int indexCount, int startIndexLocation, int baseVertexLocation)
        {
            Record("DrawIndexed", 0, 0, indexCount, startIndexLocation, baseVertexLocation);
        }

        /// <summary>Commands run when issued here, so there is no queue to flush.</summary>
        public void Flush()
        {
        }

        /// <summary>
        /// Mode and flags are ignored in this stub: the pointer always lands in the resource's
        /// existing array with its old contents, whereas Direct3D may hand out fresh memory for
        /// WriteDiscard, whose previous contents it treats as undefined.
        /// </summary>
        public DataBox MapSubresource(Resource resource, int subresource, MapMode mode, MapFlags flags)
        {
            resource.GetSubresource(subresource, out var offset, out var rowPitch, out var size);
            return new DataBox(resource.AddressOf(offset), rowPitch, size);
        }

        /// <summary>The stream covers the subresource's memory. A null resource (a constant buffer never created
        /// because its type is under 16 bytes) maps a detached 16-byte scratch block.</summary>
        public DataBox MapSubresource(Resource resource, int subresource, MapMode mode, MapFlags flags, out DataStream stream)
        {
            if (resource == null)
            {
                stream = new DataStream(16);
                return new DataBox(stream.DataPointer, 16, 16);
            }
            var box = MapSubresource(resource, subresource, mode, flags);
            stream = new DataStream(box.DataPointer, box.SlicePitch);
            return box;
        }

        public DataBox MapSubresource(Buffer resource, MapMode mode, MapFlags flags, out DataStream stream)
        {
            return MapSubresource(resource, 0, mode, flags, out stream);
        }

        /// <summary>Mapped memory is the resource's own pinned array, so writes have already landed.</summary>
        public void UnmapSubresource(Resource resource, int subresource)
        {
        }

        /// <summary>
        /// Copies the source's byte count with no check that the two resources match, unlike
        /// Direct3D, which requires the same resource type, the same dimensions and compatible
        /// formats.
        /// </summary>
        public void CopyResource(Resource source, Resource destination)
        {
            Array.Copy(source.Memory, destination.Memory, source.Memory.Length);
        }

        /// <summary>
        /// Packs the colour as four 8-bit channels whatever the texture's format, unlike Direct3D,
        /// which converts the colour to the view's format.
        /// </summary>
        public void ClearRenderTargetView(RenderTargetView renderTargetView, RawColor4 colorRGBA)
        {
            ((Texture2D)renderTargetView.Resource).Fill(colorRGBA);
        }

        /// <summary>Clears mip 0 of every array slice of a D24_UNorm_S8_UInt texture.</summary>
        public void ClearDepthStencilView(DepthStencilView depthStencilView, DepthStencilClearFlags clearFlags, float depth, byte stencil)
        {
            var texture = (Texture2D)depthStencilView.Resource;
            var depthBits = (uint)Math.Round(Math.Clamp(depth, 0f, 1f) * 0xFFFFFF);
            // Clears every array slice whatever the view describes, unlike Direct3D, which clears
            // only the subresources the view covers.
            for (var slice = 0; slice < texture.Description.ArraySize; slice++)
            {
                texture.GetSubresource(slice * texture.Description.MipLevels, out var offset, out _, out var size);
                var texels = MemoryMarshal.Cast<byte, uint>(texture.Data.AsSpan(offset, size));
                for (var i = 0; i < texels.Length; i++)
                {
                    if ((clearFlags & DepthStencilClearFlags.Depth) != 0) texels[i] = (texels[i] & 0xFF000000u) | depthBits;
                    if ((clearFlags & DepthStencilClearFlags.Stencil) != 0) texels[i] = (texels[i] & 0x00FFFFFFu) | ((uint)stencil << 24);
                }
            }
        }

        /// <summary>Box-filters each mip from the one above for 8-bit RGBA/BGRA textures; other formats keep their mips.</summary>
        public void GenerateMips(ShaderResourceView shaderResourceView)
        {
            var texture = (Texture2D)shaderResourceView.Resource;
            var description = texture.Description;
            // No check of the GenerateMipMaps option or the bind flags is made here; Direct3D
            // generates mips only for textures created with that option and with render-target and
            // shader-resource binding.
            if (description.Format != Format.R8G8B8A8_UNorm && description.Format != Format.B8G8R8A8_UNorm) return;
            var data = texture.Data;
            for (var slice = 0; slice < description.ArraySize; slice++)
            {
                for (var mip = 1; mip < description.MipLevels; mip++)
                {
                    texture.GetSubresource(slice * description.MipLevels + mip - 1, out var src, out var srcPitch, out _);
                    texture.GetSubresource(slice * description.MipLevels + mip, out var dst, out var dstPitch, out _);
                    int srcW = texture.MipWidth(mip - 1), srcH = texture.MipHeight(mip - 1);
                    for (var y = 0; y < texture.MipHeight(mip); y++)
                    {
                        for (var x = 0; x < texture.MipWidth(mip); x++)
                        {
                            int x0 = Math.Min(2 * x, srcW - 1), x1 = Math.Min(2 * x + 1, srcW - 1);
                            int y0 = Math.Min(2 * y, srcH - 1), y1 = Math.Min(2 * y + 1, srcH - 1);
                            for (var c = 0; c < 4; c++)
                            {
                                var sum = data[src + y0 * srcPitch + x0 * 4 + c] + data[src + y0 * srcPitch + x1 * 4 + c]
                                        + data[src + y1 * srcPitch + x0 * 4 + c] + data[src + y1 * srcPitch + x1 * 4 + c];
                                data[dst + y * dstPitch + x * 4 + c] = (byte)((sum + 2) / 4);
                            }
                        }
                    }
                }
            }
        }

        private void Record(string kind, int vertexCount, int startVertex, int indexCount, int startIndex, int baseVertex)
        {
            var ia = InputAssembler;
            var om = OutputMerger;
            DrawRecords.Add(new DrawRecord
            {
                Kind = kind,
                Topology = ia.PrimitiveTopology,
                VertexBuffer = ia.VertexBuffers[0],
                VertexData = (byte[])ia.VertexBuffers[0].Buffer?.Memory.Clone(),
                IndexData = (byte[])ia.IndexBuffer?.Memory.Clone(),
                InputLayout = ia.InputLayout,
                VertexShader = VertexShader.Shader,
                PixelShader = PixelShader.Shader,
                VertexConstantData = Array.ConvertAll(Trim(VertexShader.ConstantBuffers, b => b != null), b => (byte[])b?.Memory.Clone()),
                PixelConstantData = Array.ConvertAll(Trim(PixelShader.ConstantBuffers, b => b != null), b => (byte[])b?.Memory.Clone()),
                PixelShaderResources = Trim(PixelShader.ShaderResources, v => v != null),
                PixelSamplers = Trim(PixelShader.Samplers, s => s != null),
                BlendState = om.BlendState,
                DepthStencilState = om.DepthStencilState,
                RasterizerState = Rasterizer.State,
                RenderTargetView = om.RenderTargetView,
                Viewport = Rasterizer.Viewport,
                VertexCount = vertexCount,
                StartVertex = startVertex,
                IndexCount = indexCount,
                StartIndex = startIndex,
                BaseVertex = baseVertex
            });
        }

        /// <summary>A copy of the slots up to the last bound one.</summary>
        private static T[] Trim<T>(T[] slots, Predicate<T> bound)
        {
            var count = Array.FindLastIndex(slots, bound) + 1;
            var copy = new T[count];
            Array.Copy(slots, copy, count);
            return copy;
        }
    }

    /// <summary>
    /// Adds no members in this stub, unlike SharpDX, where DeviceContext1 brings the Direct3D 11.1
    /// calls such as ClearView and DiscardView.
    /// </summary>
    public class DeviceContext1 : DeviceContext
    {
    }

    /// <summary>Stand-in type: the state bound at one draw call and the call's counts. Buffers that the draw reads
    /// (slot-0 vertex buffer, index buffer, constant buffers) are also copied, as their memory is rewritten between draws.</summary>
    public class DrawRecord
    {
        public string Kind;
        public PrimitiveTopology Topology;
        public VertexBufferBinding VertexBuffer;
        public byte[] VertexData;
        public byte[] IndexData;
        public InputLayout InputLayout;
        public VertexShader VertexShader;
        public PixelShader PixelShader;
        public byte[][] VertexConstantData;
        public byte[][] PixelConstantData;
        public ShaderResourceView[] PixelShaderResources;
        public SamplerState[] PixelSamplers;
        public BlendState BlendState;
        public DepthStencilState DepthStencilState;
        public RasterizerState RasterizerState;
        public RenderTargetView RenderTargetView;
        public RawViewportF Viewport;
        public int VertexCount;
        public int StartVertex;
        public int IndexCount;
        public int StartIndex;
        public int BaseVertex;
    }
}
