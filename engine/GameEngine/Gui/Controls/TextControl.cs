using System;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Gui.Text;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Gui.Controls
{
    /// <summary>
    /// A white text block whose size follows the measured text. Assign a new TextFormat to change the format
    /// (its custom font resource is loaded by the control).
    /// </summary>
    public class TextControl : Control, ITextRenderRequest
    {
        private TextFormat _textFormat;
        private Color4 _outlineColor = new Color4(0.0f, 0.0f, 0.0f, 1.0f);
        private bool _underline, _outline;
        private float _outlineWeight;

        public TextControl(string text)
        {
            SetRequest(this);
            TextFormat = new TextFormat();
            Text = text;
        }

        public RendererTypes Type => RendererTypes.Text;

        public string Text { get; }

        public TextFormat TextFormat
        {
            get { return _textFormat; }
            set
            {
                if (_textFormat == value)
                {
                    return;
                }
                Set(ref _textFormat, value);
                if (value.CustomFontResourcePath != null)
                {
                    LoadResource(value.CustomFontResourcePath);
                }
            }
        }

        public Color4 Color => new Color4(1.0f, 1.0f, 1.0f, 1.0f);
        public bool Underline { get { return _underline; } set { Set(ref _underline, value); } }
        public bool Outline { get { return _outline; } set { Set(ref _outline, value); } }
        public float OutlineWeight { get { return _outlineWeight; } set { Set(ref _outlineWeight, value); } }
        public Color4 OutlineColor { get { return _outlineColor; } set { Set(ref _outlineColor, value); } }

        // The layout box follows the text, never a fixed block size.
        public bool UseStaticBlockSize => false;
        public Rectangle StaticBlockSize => new Rectangle();

        public void InvokeTextSizeChanged(Vector2 size)
        {
            Width = (float)Math.Ceiling(size.X);
            Height = (float)Math.Ceiling(size.Y);
        }
    }
}
