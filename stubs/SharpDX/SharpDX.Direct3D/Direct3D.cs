// Stand-in for SharpDX 4 (not the real library): SharpDX.Direct3D enums (real numeric values).
namespace SharpDX.Direct3D
{
    public enum DriverType
    {
        Hardware = 1
    }

    public enum FeatureLevel
    {
        Level_9_1 = 0x9100,
        Level_11_1 = 0xb100
    }

    public enum PrimitiveTopology
    {
        TriangleList = 4,
        TriangleStrip = 5
    }
}
