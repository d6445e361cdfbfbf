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
    }

    public class DXGIObject : ComObject
    {
        public T GetParent<T>() where T : ComObject
        {
            return QueryInterface<T>();
        }
    }

    public class Device : DXGIObject
    {
        public Adapter Adapter => QueryInterface<Adapter>();
    }

    /// <summary>Real SharpDX has DXGI.Device1 between these two; it is left out because src would find `Device1` ambiguous.</summary>
    public class Device2 : Device
    {
        public int MaximumFrameLatency { get; set; } = 3;
    }

    public class Adapter : DXGIObject
    {
    }

    public class Output : DXGIObject
    {
    }

    public class Factory2 : DXGIObject
    {
    }

    /// <summary>The DXGI view of a Direct3D11 Texture2D (its QueryInterface&lt;Surface&gt;()).</summary>
    public class Surface : DXGIObject
    {
        /// <summary>Stand-in member: the texture this surface views.</summary>
        public Direct3D11.Texture2D Texture => (Direct3D11.Texture2D)Root;

        public SurfaceDescription Description
        {
            get
            {
                var d = Texture.Description;
                return new SurfaceDescription { Width = d.Width, Height = d.Height };
            }
        }

        /// <summary>Maps mip 0 of the texture; the stream reads the texture's memory.</summary>
        public DataRectangle Map(MapFlags flags, out DataStream dataStream)
        {
            Texture.GetSubresource(0, out var offset, out var rowPitch, out var size);
            dataStream = new DataStream(Texture.AddressOf(offset), size);
            return new DataRectangle(Texture.AddressOf(offset), rowPitch);
        }

        /// <summary>The texture memory stays pinned for the texture's life, so nothing is copied back.</summary>
        public void Unmap()
        {
        }
    }

    /// <summary>The native side of a XAML SwapChainPanel: ComObject.As&lt;ISwapChainPanelNative&gt;(panel).</summary>
    public class ISwapChainPanelNative : ComObject
    {
        /// <summary>Set by the app; the stand-in also lets the host read it back from the panel.</summary>
        public SwapChain SwapChain { get; set; }
    }
}
