/*
 * Control that is its own text render request. A renderer measures the text and reports back
 * through InvokeTextSizeChanged, which sets Width and Height. Assigning a format with a custom
 * font loads that font through the base class, and nothing is drawn until it is loaded.
 */
using System;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Gui.Text;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Gui.Controls
{
    /// <summary>
    /// A text block. Its size follows the measured text unless UseStaticBlockSize fixes the layout box.
    /// Assign a new TextFormat to change the format (its custom font resource is loaded by the control).
    /// </summary>
    public class TextControl : Control, ITextRenderRequest
    {
        private string _text;
        private TextFormat _textFormat;
        /// <summary>
        /// Text defaults to opaque white; the outline defaults to opaque black.
        /// </summary>
        private Color4 _color = new Color4(1.0f, 1.0f, 1.0f, 1.0f);
        private Color4 _outlineColor = new Color4(0.0f, 0.0f, 0.0f, 1.0f);
        private bool _underline, _outline, _useStaticBlockSize;
        private float _outlineWeight;
        private Rectangle _staticBlockSize;

        public TextControl(string text)
        {
            SetRequest(this);
            // The format is set before the text. A new TextFormat has no custom font path, so
            // nothing is loaded here.
            TextFormat = new TextFormat();
            Text = text;
        }

        public RendererTypes Type => RendererTypes.Text;

        public string Text { get { return _text; } set { Set(ref _text, value); } }

        public TextFormat TextFormat
        {
            get { return _textFormat; }
            set
            {
                // Compared by reference, so editing fields of the current instance is not seen as
                // a change.
                if (_textFormat == value)
                {
                    return;
                }
                if (value.CustomFontResourcePath != null)
                {
                    // Loading before Set raises the pending count before the control turns dirty,
                    // so the redraw this triggers draws nothing until the font is in.
                    LoadResource(value.CustomFontResourcePath);
                }
                Set(ref _textFormat, value);
            }
        }

        public Color4 Color { get { return _color; } set { Set(ref _color, value); } }
        public bool Underline { get { return _underline; } set { Set(ref _underline, value); } }
        public bool Outline { get { return _outline; } set { Set(ref _outline, value); } }
        public float OutlineWeight { get { return _outlineWeight; } set { Set(ref _outlineWeight, value); } }
        public Color4 OutlineColor { get { return _outlineColor; } set { Set(ref _outlineColor, value); } }
        public bool UseStaticBlockSize { get { return _useStaticBlockSize; } set { Set(ref _useStaticBlockSize, value); } }

        // Only Width and Height are read.
        public Rectangle StaticBlockSize { get { return _staticBlockSize; } set { Set(ref _staticBlockSize, value); } }

        public void InvokeTextSizeChanged(Vector2 size)
        {
            // Example: a measured 120.3 by 18.7 becomes 121 by 19. Whole pixels mean a repeated
            // report of the same size changes nothing and causes no redraw.
            Width = (float)Math.Ceiling(size.X);
            Height = (float)Math.Ceiling(size.Y);
        }
    }
}
