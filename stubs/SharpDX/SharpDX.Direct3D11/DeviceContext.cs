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
        private InputAssemblerStage _inputAssembler;
        private VertexShaderStage _vertexShader;
        private PixelShaderStage _pixelShader;
        private RasterizerStage _rasterizer;
        private OutputMergerStage _outputMerger;
        private List<DrawRecord> _drawRecords;

        internal DeviceContext(Device device) : base(device)
        {
            _inputAssembler = new InputAssemblerStage();
            _vertexShader = new VertexShaderStage();
            _pixelShader = new PixelShaderStage();
            _rasterizer = new RasterizerStage();
            _outputMerger = new OutputMergerStage();
            _drawRecords = new List<DrawRecord>();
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
            Record("Draw", vertexCount, startVertexLocation, 0, 0, 0, 1, 0);
        }

        public void DrawIndexed(int indexCount, int startIndexLocation, int baseVertexLocation)
        {
            Record("DrawIndexed", 0, 0, indexCount, startIndexLocation, baseVertexLocation, 1, 0);
        }

        public void DrawInstanced(int vertexCountPerInstance, int instanceCount, int startVertexLocation, int startInstanceLocation)
        {
            Record("DrawInstanced", vertexCountPerInstance, startVertexLocation, 0, 0, 0, instanceCount, startInstanceLocation);
        }

        public void DrawIndexedInstanced(int indexCountPerInstance, int instanceCount, int startIndexLocation, int baseVertexLocation, int startInstanceLocation)
        {
            Record("DrawIndexedInstanced", 0, 0, indexCountPerInstance, startIndexLocation, baseVertexLocation, instanceCount, startInstanceLocation);
        }

        /// <summary>Commands run when issued here, so there is no queue to flush.</summary>
        public void Flush()
        {
        }

        public DataBox MapSubresource(Resource resource, int subresource, MapMode mode, MapFlags flags)
        {
            if (resource.ResourceUsage == ResourceUsage.Default || resource.ResourceUsage == ResourceUsage.Immutable)
            {
                throw new SharpDXException(new Result(unchecked((int)0x80070057)));
            }
            resource.GetSubresource(subresource, out var offset, out var rowPitch, out var slicePitch, out _);
            return new DataBox(resource.AddressOf(offset), rowPitch, slicePitch);
        }

        /// <summary>The stream covers the subresource's memory. A null resource (a constant buffer never created
        /// because its type is under 16 bytes) maps a detached 16-byte scratch block.</summary>
        public DataBox MapSubresource(Resource resource, int subresource, MapMode mode, MapFlags flags, out DataStream stream)
        {
            if (resource == null)
            {
                stream = new DataStream(16, true, true);
                return new DataBox(stream.DataPointer, 16, 16);
            }
            var box = MapSubresource(resource, subresource, mode, flags);
            resource.GetSubresource(subresource, out _, out _, out _, out var size);
            stream = new DataStream(box.DataPointer, size, true, mode != MapMode.Read);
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

        public void UpdateSubresource<T>(T[] data, Resource resource, int subresource = 0, int rowPitch = 0, int depthPitch = 0) where T : struct
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                resource.WriteSubresource(subresource, handle.AddrOfPinnedObject(), rowPitch, MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data)).Length);
            }
            finally
            {
                handle.Free();
            }
        }

        public void UpdateSubresource<T>(ref T data, Resource resource, int subresource = 0, int rowPitch = 0, int depthPitch = 0) where T : struct
        {
            UpdateSubresource(new[] { data }, resource, subresource, rowPitch, depthPitch);
        }

        public void UpdateSubresource(DataBox source, Resource resource, int subresource = 0)
        {
            var rows = resource.RowCount(subresource);
            resource.WriteSubresource(subresource, source.DataPointer, source.RowPitch, source.RowPitch > 0 ? source.RowPitch * rows : int.MaxValue);
        }

        public void CopyResource(Resource source, Resource destination)
        {
            if (source.Memory.Length != destination.Memory.Length)
            {
                throw new ArgumentException($"CopyResource needs resources of one size ({source.Memory.Length} vs {destination.Memory.Length} bytes).");
            }
            Array.Copy(source.Memory, destination.Memory, source.Memory.Length);
        }

        /// <summary>Fills mip 0 of every array slice of the view's texture with the colour, encoded for its format.</summary>
        public void ClearRenderTargetView(RenderTargetView renderTargetView, RawColor4 colorRGBA)
        {
            var texture = (Texture2D)renderTargetView.Resource;
            FillMip0(texture, EncodeColor(texture.Description.Format, colorRGBA));
        }

        public void ClearDepthStencilView(DepthStencilView depthStencilView, DepthStencilClearFlags clearFlags, float depth, byte stencil)
        {
            var texture = (Texture2D)depthStencilView.Resource;
            var format = texture.Description.Format;
            var clearDepth = (clearFlags & DepthStencilClearFlags.Depth) != 0;
            var clearStencil = (clearFlags & DepthStencilClearFlags.Stencil) != 0;
            depth = Math.Clamp(depth, 0f, 1f);
            for (var slice = 0; slice < texture.Description.ArraySize; slice++)
            {
                texture.GetSubresource(slice * texture.Description.MipLevels, out var offset, out _, out _, out var size);
                var span = texture.Data.AsSpan(offset, size);
                switch (format)
                {
                    case Format.D24_UNorm_S8_UInt:
                        var texels = MemoryMarshal.Cast<byte, uint>(span);
                        var depthBits = (uint)Math.Round(depth * 0xFFFFFF);
                        for (var i = 0; i < texels.Length; i++)
                        {
                            if (clearDepth) texels[i] = (texels[i] & 0xFF000000u) | depthBits;
                            if (clearStencil) texels[i] = (texels[i] & 0x00FFFFFFu) | ((uint)stencil << 24);
                        }
                        break;
                    case Format.D32_Float:
                        if (clearDepth) MemoryMarshal.Cast<byte, float>(span).Fill(depth);
                        break;
                    case Format.D16_UNorm:
                        if (clearDepth) MemoryMarshal.Cast<byte, ushort>(span).Fill((ushort)Math.Round(depth * 0xFFFF));
                        break;
                    default:
                        throw new NotSupportedException("ClearDepthStencilView: the stand-in has no depth layout for " + format + ".");
                }
            }
        }

        /// <summary>Box-filters each mip from the one above for 8-bit four-channel formats; other formats keep their mips.</summary>
        public void GenerateMips(ShaderResourceView shaderResourceView)
        {
            var texture = (Texture2D)shaderResourceView.Resource;
            var description = texture.Description;
            if (FormatHelper.SizeOfInBytes(description.Format) != 4 || IsFloatOrDepth(description.Format)) return;
            var data = texture.Data;
            for (var slice = 0; slice < description.ArraySize; slice++)
            {
                for (var mip = 1; mip < description.MipLevels; mip++)
                {
                    texture.GetSubresource(slice * description.MipLevels + mip - 1, out var src, out var srcPitch, out _, out _);
                    texture.GetSubresource(slice * description.MipLevels + mip, out var dst, out var dstPitch, out _, out _);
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

        private static bool IsFloatOrDepth(Format format) => format == Format.D32_Float || format == Format.R32_Float || format == Format.R32_UInt || format == Format.D24_UNorm_S8_UInt;

        private static void FillMip0(Texture2D texture, byte[] texel)
        {
            for (var slice = 0; slice < texture.Description.ArraySize; slice++)
            {
                texture.GetSubresource(slice * texture.Description.MipLevels, out var offset, out _, out _, out var size);
                for (var i = offset; i < offset + size; i += texel.Length)
                {
                    Array.Copy(texel, 0, texture.Data, i, texel.Length);
                }
            }
        }

        private static byte[] EncodeColor(Format format, RawColor4 c)
        {
            byte B(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
            switch (format)
            {
                case Format.R8G8B8A8_UNorm:
                case Format.R8G8B8A8_UNorm_SRgb:
                    return new[] { B(c.R), B(c.G), B(c.B), B(c.A) };
                case Format.B8G8R8A8_UNorm:
                case Format.B8G8R8A8_UNorm_SRgb:
                case Format.B8G8R8X8_UNorm:
                    return new[] { B(c.B), B(c.G), B(c.R), B(c.A) };
                case Format.R32G32B32A32_Float:
                    return MemoryMarshal.AsBytes(new[] { c.R, c.G, c.B, c.A }.AsSpan()).ToArray();
                default:
                    throw new NotSupportedException("ClearRenderTargetView: the stand-in has no colour encoding for " + format + ".");
            }
        }

        private void Record(string kind, int vertexCount, int startVertex, int indexCount, int startIndex, int baseVertex, int instanceCount, int startInstance)
        {
            var ia = InputAssembler;
            var om = OutputMerger;
            var vertexBuffers = Trim(ia.VertexBuffers, b => b.Buffer != null);
            DrawRecords.Add(new DrawRecord
            {
                Kind = kind,
                Topology = ia.PrimitiveTopology,
                VertexBuffers = vertexBuffers,
                VertexBuffer = ia.VertexBuffers[0],
                VertexData = (byte[])ia.VertexBuffers[0].Buffer?.Data.Clone(),
                IndexBuffer = ia.IndexBuffer,
                IndexFormat = ia.IndexFormat,
                IndexOffset = ia.IndexOffset,
                IndexData = (byte[])ia.IndexBuffer?.Data.Clone(),
                InputLayout = ia.InputLayout,
                VertexShader = VertexShader.Shader,
                PixelShader = PixelShader.Shader,
                VertexConstantBuffers = Trim(VertexShader.ConstantBuffers, b => b != null),
                VertexConstantData = Array.ConvertAll(Trim(VertexShader.ConstantBuffers, b => b != null), b => (byte[])b?.Data.Clone()),
                PixelConstantBuffers = Trim(PixelShader.ConstantBuffers, b => b != null),
                PixelConstantData = Array.ConvertAll(Trim(PixelShader.ConstantBuffers, b => b != null), b => (byte[])b?.Data.Clone()),
                PixelShaderResources = Trim(PixelShader.ShaderResources, v => v != null),
                PixelSamplers = Trim(PixelShader.Samplers, s => s != null),
                BlendState = om.BlendState,
                BlendFactor = om.BlendFactor,
                DepthStencilState = om.DepthStencilState,
                StencilReference = om.DepthStencilReference,
                RasterizerState = Rasterizer.State,
                RenderTargetView = om.RenderTargetView,
                DepthStencilView = om.DepthStencilView,
                Viewport = Rasterizer.Viewport,
                VertexCount = vertexCount,
                StartVertex = startVertex,
                IndexCount = indexCount,
                StartIndex = startIndex,
                BaseVertex = baseVertex,
                InstanceCount = instanceCount,
                StartInstance = startInstance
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

    public class DeviceContext1 : DeviceContext
    {
        protected DeviceContext1()
        {
        }
    }

    /// <summary>Stand-in type: the state bound at one draw call and the call's counts. Buffers that the draw reads
    /// (slot-0 vertex buffer, index buffer, constant buffers) are also copied, as their memory is rewritten between draws.</summary>
    public class DrawRecord
    {
        public string Kind;
        public PrimitiveTopology Topology;
        public VertexBufferBinding VertexBuffer;
        public VertexBufferBinding[] VertexBuffers;
        public byte[] VertexData;
        public Buffer IndexBuffer;
        public Format IndexFormat;
        public int IndexOffset;
        public byte[] IndexData;
        public InputLayout InputLayout;
        public VertexShader VertexShader;
        public PixelShader PixelShader;
        public Buffer[] VertexConstantBuffers;
        public byte[][] VertexConstantData;
        public Buffer[] PixelConstantBuffers;
        public byte[][] PixelConstantData;
        public ShaderResourceView[] PixelShaderResources;
        public SamplerState[] PixelSamplers;
        public BlendState BlendState;
        public RawColor4 BlendFactor;
        public DepthStencilState DepthStencilState;
        public int StencilReference;
        public RasterizerState RasterizerState;
        public RenderTargetView RenderTargetView;
        public DepthStencilView DepthStencilView;
        public RawViewportF Viewport;
        public int VertexCount;
        public int StartVertex;
        public int IndexCount;
        public int StartIndex;
        public int BaseVertex;
        public int InstanceCount;
        public int StartInstance;
    }
}
