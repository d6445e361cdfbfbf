using System;
using Torrarex.GameEngine.Rendering;
using Torrarex.Win10.Core.Utils;

namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// The size and DPI of the display, set by the back buffer target (the view state is not kept).
    /// </summary>
    public class DisplayManager
    {
        public event EventHandler<EventArgs> SizeChanged;

        public int Width { get; private set; }

        public int Height { get; private set; }

        public float Dpi { get; private set; } = 96;

        public void SetState(float dpi, int width, int height, DisplayViewState viewState)
        {
            var changed = dpi != Dpi || width != Width || height != Height;
            Dpi = dpi;
            Width = width;
            Height = height;

            if (changed)
            {
                SizeChanged.SafeInvoke(this);
            }
        }
    }
}
