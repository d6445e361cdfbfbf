using System;
using Torrarex.GameEngine.Rendering;
using Torrarex.Win10.Core.Utils;

namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// The size, DPI and view state of the display, set by the back buffer target.
    /// </summary>
    public class DisplayManager
    {
        public event EventHandler<EventArgs> SizeChanged;

        public int Width { get; private set; }

        public int Height { get; private set; }

        public float Dpi { get; private set; } = 96;

        public DisplayViewState ViewState { get; private set; }

        public void SetState(float dpi, int width, int height, DisplayViewState viewState)
        {
            var changed = dpi != Dpi || width != Width || height != Height;
            Dpi = dpi;
            Width = width;
            Height = height;
            ViewState = viewState;

            if (changed)
            {
                SizeChanged.SafeInvoke(this);
            }
        }
    }
}
