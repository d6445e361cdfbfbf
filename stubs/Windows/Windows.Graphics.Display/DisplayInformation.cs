// Stand-in for the Windows Runtime (not the real one): one display at 96 DPI, landscape.
using System;
using Windows.Foundation;

namespace Windows.Graphics.Display
{
    [Flags]
    public enum DisplayOrientations
    {
        None = 0,
        Landscape = 1,
        Portrait = 2,
        LandscapeFlipped = 4,
        PortraitFlipped = 8,
    }

    public sealed class DisplayInformation
    {
        private static readonly DisplayInformation _current = new DisplayInformation();

        private DisplayInformation()
        {
        }

        public static DisplayInformation GetForCurrentView() => _current;

        public float LogicalDpi { get; private set; } = 96;
        public DisplayOrientations CurrentOrientation { get; private set; } = DisplayOrientations.Landscape;
        public DisplayOrientations NativeOrientation => DisplayOrientations.Landscape;

        public event TypedEventHandler<DisplayInformation, object> DpiChanged;
        public event TypedEventHandler<DisplayInformation, object> OrientationChanged;
        public event TypedEventHandler<DisplayInformation, object> DisplayContentsInvalidated;

        // Stand-in members for the host's part (what the OS does).
        public void SetDpi(float logicalDpi)
        {
            LogicalDpi = logicalDpi;
            DpiChanged?.Invoke(this, null);
        }

        public void SetOrientation(DisplayOrientations orientation)
        {
            CurrentOrientation = orientation;
            OrientationChanged?.Invoke(this, null);
        }

        public void InvalidateContents()
        {
            DisplayContentsInvalidated?.Invoke(this, null);
        }
    }
}
