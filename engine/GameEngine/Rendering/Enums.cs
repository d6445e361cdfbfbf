using System;

namespace Torrarex.GameEngine.Rendering
{
    // 2D sorts before 3D (RenderListSorterEx compares the int values).
    public enum DisplayDimensionMode
    {
        Mode2D = 0,
        Mode3D = 1
    }

    // 0..6 index BlendStateProvider's table. None (Default, BlendModeRuntimeDetection) and Opaque are the "auto"
    // modes, outside the table: BaseMaterial resolves them to AlphaBlend when blending is required, else to None, and
    // RenderStateManager binds the NoBlend state for None and Opaque.
    public enum BlendMode
    {
        NoColorWrite = 0,
        NoBlend = 1,
        AlphaBlend = 2,
        PremultipliedAlpha = 3,
        Add = 4,
        Subtract = 5,
        AlphaIn = 6,
        None = 7,
        Opaque = 8,
        /// <summary>
        /// Aliases share their target's value, so a switch cannot list both names and a comparison
        /// cannot tell them apart.
        /// </summary>
        Default = None,
        BlendModeRuntimeDetection = None,
        BlendModeOpaque = NoBlend,
        BlendModeTransparency = AlphaBlend
    }

    // D3D11 order, 1-based (RasterizerStateProvider indexes value - 1). Clockwise culls the clockwise (front) faces.
    public enum CullMode
    {
        None = 1,
        Front = 2,
        Back = 3,
        /// <summary>
        /// Same value as Front; the two are indistinguishable at run time.
        /// </summary>
        Clockwise = Front
    }

    // Indexes DepthStencilStateProvider: 0 no test/no write, 1 test only, 2 test and write, 3 write only.
    public enum DepthBufferUsage
    {
        Disabled = 0,
        ReadOnly = 1,
        ReadWrite = 2,
        /// <summary>
        /// On, Off, None, WriteOne and MaskMatchingPixelsTest below are aliases too, with the same
        /// consequence.
        /// </summary>
        On = ReadWrite
    }

    // 0..3 are built by DepthStencilStateProvider; 0 (with test 0) means the stencil is off.
    public enum StencilBufferWrite
    {
        Keep = 0,
        Incr = 1,
        Decr = 2,
        Invert = 3,
        Off = Keep,
        WriteOne = Incr
    }

    // 0..4 are built by DepthStencilStateProvider. Greater passes where the stencil value is above the reference,
    // i.e. on the pixels a mask incremented (reference 0).
    public enum StencilBufferTest
    {
        Always = 0,
        Equal = 1,
        Greater = 2,
        Less = 3,
        NotEqual = 4,
        Off = Always,
        None = Always,
        MaskMatchingPixelsTest = Greater
    }

    public enum TextureSamplerAddressMode
    {
        Wrap = 0,
        Clamp = 1,
        Mirror = 2,
        Border = 3
    }

    public enum TextureSamplerSmoothingMode
    {
        Point = 0,
        Box = 1,
        Linear = 2,
        Anisotropic = 3
    }

    /// <summary>
    /// There is no zero member: no flip is (SpriteFlip)0, and both flips are 3.
    /// </summary>
    [Flags]
    public enum SpriteFlip
    {
        Horizontal = 1,
        Vertical = 2
    }

    public enum RendererImplementationType
    {
        Custom,
        Model,
        Sprite,
        Sprite3D,
        Trail3D,
        Trail2D
    }

    public enum ParticleRendererImplementationType
    {
        Quad
    }

    public enum MaterialImplementationType
    {
        Textured,
        LightedTextured,
        Particle
    }

    public enum LightingMethod
    {
        None,
        VertexLighting,
        PixelLighting
    }

    public enum Direct3DDeviceStatus
    {
        OK,
        DEVICE_REMOVED,
        DEVICE_RESET,
        DEVICE_HUNG,
        DRIVER_INTERNAL_ERROR,
        INVALID_CALL,
        DXGI_ERROR
    }

    /// <summary>
    /// Each member is a separate bit, so several can be set at once; Default (0) means none are
    /// set.
    /// </summary>
    [Flags]
    public enum DisplayViewState
    {
        Default = 0,
        LogicalView = 1,
        Filled = 2,
        FullScreen = 4,
        Horizontal = 8,
        Snapped = 16,
        Landscape = 32,
        LandscapeFlipped = 64,
        Portrait = 128
    }
}
