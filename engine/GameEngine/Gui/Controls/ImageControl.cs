using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Gui.Controls
{
    /// <summary>
    /// Shows a texture resource (loaded by the control) stretched over the control; its size defaults to the image's size.
    /// </summary>
    public class ImageControl : Control, IImageRenderRequest
    {
        private Vector2 _imageSize;
        private ImageRenderingTechnique _renderingTechnique = ImageRenderingTechnique.EffectGraph;
        private bool _geometryMask;
        private BoundingBox _rectangleMaskGeometry;

        public ImageControl(string image)
        {
            SetRequest(this);
            Image = image;
            LoadResource(image);
        }

        public RendererTypes Type => RendererTypes.Image;

        public string Image { get; }

        public ImageRenderingTechnique RenderingTechnique { get { return _renderingTechnique; } set { Set(ref _renderingTechnique, value); } }

        // With the opacity-mask technique: show the image only inside RectangleMaskGeometry.
        public bool GeometryMask { get { return _geometryMask; } set { Set(ref _geometryMask, value); } }
        public BoundingBox RectangleMaskGeometry { get { return _rectangleMaskGeometry; } set { Set(ref _rectangleMaskGeometry, value); } }

        // No caller flips an image.
        public bool FlipHorizontal => false;
        public bool FlipVertical => false;

        public Vector2 Scale => new Vector2(_imageSize.X > 0.0f ? Width / _imageSize.X : 1.0f, _imageSize.Y > 0.0f ? Height / _imageSize.Y : 1.0f);

        public void InvokeImageSizeChanged(Vector2 size, string image)
        {
            if (image != Image)
            {
                return;
            }
            Set(ref _imageSize, size);
            if (Width == 0.0f && Height == 0.0f)
            {
                Width = size.X;
                Height = size.Y;
            }
        }
    }
}
