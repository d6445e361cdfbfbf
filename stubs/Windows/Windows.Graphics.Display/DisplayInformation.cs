// Stand-in for the Windows Runtime (not the real one): one display at 96 DPI, landscape.
using Windows.Foundation;

namespace Windows.Graphics.Display
{
    public enum DisplayOrientations
    {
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

        public float LogicalDpi => 96;
        public DisplayOrientations CurrentOrientation => DisplayOrientations.Landscape;

        // Never raised: the stand-in display keeps its DPI.
        public event TypedEventHandler<DisplayInformation, object> DpiChanged;
    }
}
