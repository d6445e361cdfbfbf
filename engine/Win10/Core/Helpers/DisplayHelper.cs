/*
 * Reports the app's view state from the orientation of the current view's display, and only ever
 * answers full-screen portrait or landscape.
 */
using Windows.Graphics.Display;

namespace Torrarex.Win10.Core.Helpers
{
    public enum States
    {
        Filled,
        FullScreenLandscape,
        FullScreenPortrait,
        Snapped
    }

    public static class DisplayHelper
    {
        public static DisplayInformation DisplayInformation => DisplayInformation.GetForCurrentView();
    }

    public static class AppViewHelper
    {
        /// <summary>
        /// The app runs full screen; portrait or landscape follows the display orientation.
        /// </summary>
        public static States ViewState
        {
            get
            {
                var orientation = DisplayHelper.DisplayInformation.CurrentOrientation;
                // Portrait and PortraitFlipped give portrait; every other orientation, including
                // Landscape, LandscapeFlipped and None, gives landscape.
                return orientation == DisplayOrientations.Portrait || orientation == DisplayOrientations.PortraitFlipped
                    ? States.FullScreenPortrait
                    : States.FullScreenLandscape;
            }
        }
    }
}
