/*
 * Contracts between controls and GUI renderers: each request gives its renderer type, look, world
 * matrix and bounds. Image and text requests also carry callbacks through which a renderer reports
 * the measured size back. The shown controls implement these interfaces on themselves.
 */
using Torrarex.GameEngine.Gui.Text;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Gui.RenderRequests
{
    // 2D renderers register under the short names, 3D renderers under the long ones; both mean the same request type.
    public enum RendererTypes
    {
        Image = 0,
        Rectangle = 1,
        Text = 2,
        /// <summary>
        /// Aliases share values, e.g. TextImageRenderer equals Text, so a switch cannot list both
        /// names and ToString may give either.
        /// </summary>
        ImageRenderer = Image,
        RectangleRenderer = Rectangle,
        TextImageRenderer = Text
    }

    public enum ImageRenderingTechnique
    {
        EffectGraph,
        OpacityMask
    }

    public interface IRenderRequest
    {
        RendererTypes Type { get; }
        string Id { get; }
        float Alpha { get; }
        bool Disabled { get; }
        float DisabledBrightness { get; }
        Rendering.BlendMode BlendMode { get; }
        Matrix World { get; }
        BoundingBox BoundingBox { get; set; }
    }

    public interface IImageRenderRequest : IRenderRequest
    {
        string Image { get; }
        ImageRenderingTechnique RenderingTechnique { get; }
        bool GeometryMask { get; }
        BoundingBox RectangleMaskGeometry { get; }
        bool FlipHorizontal { get; }
        bool FlipVertical { get; }
        Vector2 Scale { get; }
        /// <summary>
        /// The image path lets the control ignore a report for an image it no longer shows.
        /// </summary>
        void InvokeImageSizeChanged(Vector2 size, string image);
    }

    public interface IRectangleRenderRequest : IRenderRequest
    {
        Color4 Color { get; }
        bool Gradient { get; }
        Color4 GradientFrom { get; }
        Color4 GradientTo { get; }
    }

    public interface ITextRenderRequest : IRenderRequest
    {
        string Text { get; }
        TextFormat TextFormat { get; }
        Color4 Color { get; }
        bool Underline { get; }
        bool Outline { get; }
        float OutlineWeight { get; }
        Color4 OutlineColor { get; }
        bool UseStaticBlockSize { get; }
        Rectangle StaticBlockSize { get; }
        void InvokeTextSizeChanged(Vector2 size);
    }
}
