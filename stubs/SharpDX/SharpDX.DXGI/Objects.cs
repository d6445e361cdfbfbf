// Stand-in for SharpDX 4 (not the real library): DXGI objects. They are views (QueryInterface / GetParent)
// of a Direct3D11 identity: DXGI Device/Device2, Adapter and Factory2 of a D3D11 device, Surface of a Texture2D.
namespace SharpDX.DXGI
{
    public struct SampleDescription
    {
        public int Count;
        public int Quality;

        public SampleDescription(int count, int quality)
        {
            Count = count;
            Quality = quality;
        }
    }

    public struct SurfaceDescription
    {
        public int Width;
        public int Height;
        public Format Format;
        public SampleDescription SampleDescription;
    }

    public class DXGIObject : ComObject
    {
        protected DXGIObject()
        {
        }

        public T GetParent<T>() where T : ComObject
        {
            return QueryInterface<T>();
        }
    }

    public class Device : DXGIObject
    {
        protected Device()
        {
        }

        public Adapter Adapter => QueryInterface<Adapter>();
    }

    /// <summary>Real SharpDX has DXGI.Device1 between these two; it is left out because src would find `Device1` ambiguous.</summary>
    public class Device2 : Device
    {
        protected Device2()
        {
        }

        public int MaximumFrameLatency { get; set; } = 3;
    }

    public class Adapter : DXGIObject
    {
        protected Adapter()
        {
        }
    }

    public class Output : DXGIObject
    {
        protected Output()
        {
        }
    }

    public class Factory : DXGIObject
    {
        protected Factory()
        {
        }
    }

    public class Factory1 : Factory
    {
        protected Factory1()
        {
        }
    }

    public class Factory2 : Factory1
    {
        protected Factory2()
        {
        }
    }

    /// <summary>The DXGI view of a Direct3D11 Texture2D (its QueryInterface&lt;Surface&gt;()).</summary>
    public class Surface : DXGIObject
    {
        private bool _mapped;

        protected Surface()
        {
        }

        /// <summary>Stand-in member: the texture this surface views.</summary>
        public Direct3D11.Texture2D Texture => (Direct3D11.Texture2D)Root;

        public SurfaceDescription Description
        {
            get
            {
                var d = Texture.Description;
                return new SurfaceDescription { Width = d.Width, Height = d.Height, Format = d.Format, SampleDescription = d.SampleDescription };
            }
        }

        public DataRectangle Map(MapFlags flags)
        {
            if (_mapped) throw new SharpDXException(ResultCode.InvalidCall);
            _mapped = true;
            var texture = Texture;
            texture.GetSubresource(0, out var offset, out var rowPitch, out _, out _);
            return new DataRectangle(texture.AddressOf(offset), rowPitch);
        }

        /// <summary>Maps mip 0 of the texture; the stream reads and writes the texture's memory.</summary>
        public DataRectangle Map(MapFlags flags, out DataStream dataStream)
        {
            var rectangle = Map(flags);
            Texture.GetSubresource(0, out _, out _, out _, out var size);
            dataStream = new DataStream(rectangle.DataPointer, size, true, (flags & MapFlags.Write) != 0);
            return rectangle;
        }

        /// <summary>The texture memory stays pinned for the texture's life, so nothing is copied back.</summary>
        public void Unmap()
        {
            if (!_mapped) throw new SharpDXException(ResultCode.InvalidCall);
            _mapped = false;
        }
    }

    /// <summary>The native side of a XAML SwapChainPanel: ComObject.As&lt;ISwapChainPanelNative&gt;(panel).</summary>
    public class ISwapChainPanelNative : ComObject
    {
        protected ISwapChainPanelNative()
        {
        }

        /// <summary>Set by the app; the stand-in also lets the host read it back from the panel.</summary>
        public SwapChain SwapChain { get; set; }
    }
}
