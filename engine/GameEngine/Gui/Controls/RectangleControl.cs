/*
 * Control that is its own rectangle render request. Its colour and gradient settings go through
 * the base setter, so each real change marks it dirty for the next GUI redraw.
 */
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Gui.Controls
{
    /// <summary>
    /// A filled rectangle: one colour, or a vertical gradient from GradientFrom (top) to GradientTo (bottom).
    /// </summary>
    public class RectangleControl : Control, IRectangleRenderRequest
    {
        private Color4 _color, _gradientFrom, _gradientTo;
        private bool _gradient;

        public RectangleControl()
        {
            SetRequest(this);
        }

        public RendererTypes Type => RendererTypes.Rectangle;

        public Color4 Color { get { return _color; } set { Set(ref _color, value); } }
        /// <summary>
        /// The flat colour and both gradient colours are stored apart, so switching Gradient keeps
        /// the other set as it was.
        /// </summary>
        public bool Gradient { get { return _gradient; } set { Set(ref _gradient, value); } }
        public Color4 GradientFrom { get { return _gradientFrom; } set { Set(ref _gradientFrom, value); } }
        public Color4 GradientTo { get { return _gradientTo; } set { Set(ref _gradientTo, value); } }
    }
}
