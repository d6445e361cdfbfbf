/*
 * Control that is its own image render request. Setting Image loads the texture through the base
 * class, which holds back drawing until the load completes. A renderer later reports the image's
 * pixel size through InvokeImageSizeChanged. That size fills in a control left at zero size and
 * sets the Scale between control and image. Flip flags mirror the world matrix.
 */
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Gui.Controls
{
    /// <summary>
    /// Shows a texture resource stretched over the control (its size defaults to the image's size).
    /// </summary>
    public class ImageControl : Control, IImageRenderRequest
    {
        private string _image;
        private Vector2 _imageSize;
        private ImageRenderingTechnique _renderingTechnique = ImageRenderingTechnique.EffectGraph;
        private bool _geometryMask, _flipHorizontal, _flipVertical;
        private BoundingBox _rectangleMaskGeometry;

        public ImageControl(string image)
        {
            SetRequest(this);
            Image = image;
        }

        public RendererTypes Type => RendererTypes.Image;

        // Texture resource path; the control loads it.
        public string Image
        {
            get { return _image; }
            set
            {
                // Setting the same path again neither reloads it nor raises the pending count.
                if (_image == value)
                {
                    return;
                }
                _image = value;
                Dirty = true;
                // Changing the image while an earlier load is pending raises the count again, so
                // the control shows only after both loads finish.
                if (!string.IsNullOrEmpty(value))
                {
                    LoadResource(value);
                }
            }
        }

        public ImageRenderingTechnique RenderingTechnique { get { return _renderingTechnique; } set { Set(ref _renderingTechnique, value); } }

        // With the opacity-mask technique: show the image only inside RectangleMaskGeometry.
        public bool GeometryMask { get { return _geometryMask; } set { Set(ref _geometryMask, value); } }
        public BoundingBox RectangleMaskGeometry { get { return _rectangleMaskGeometry; } set { Set(ref _rectangleMaskGeometry, value); } }

        public bool FlipHorizontal { get { return _flipHorizontal; } set { Set(ref _flipHorizontal, value); } }
        public bool FlipVertical { get { return _flipVertical; } set { Set(ref _flipVertical, value); } }

        /// <summary>
        /// Example: a 200 by 100 image on a 100 by 100 control gives (0.5, 1). An axis whose image
        /// size is not yet reported gives 1, which avoids dividing by zero.
        /// </summary>
        public Vector2 Scale => new Vector2(_imageSize.X > 0.0f ? Width / _imageSize.X : 1.0f, _imageSize.Y > 0.0f ? Height / _imageSize.Y : 1.0f);

        // A flip mirrors the quad; the 3D renderer turns culling around for it.
        public override Matrix World
        {
            get
            {
                var world = base.World;
                // Negating the scale mirrors the quad about its centre; the translation in M41 and
                // M42 is kept.
                world.M11 = FlipHorizontal ? -world.M11 : world.M11;
                world.M22 = FlipVertical ? -world.M22 : world.M22;
                return world;
            }
        }

        public void InvokeImageSizeChanged(Vector2 size, string image)
        {
            // Drops a late report for an image the control no longer shows.
            if (image != Image)
            {
                return;
            }
            Set(ref _imageSize, size);
            // Only a control with both sides zero takes the image's size; a control with either
            // side set keeps its size.
            if (Width == 0.0f && Height == 0.0f)
            {
                Width = size.X;
                Height = size.Y;
            }
        }
    }
}
