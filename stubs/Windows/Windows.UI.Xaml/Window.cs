// Stand-in for the Windows Runtime (not the real one): the app's one XAML window.
using Windows.UI.Core;

namespace Windows.UI.Xaml
{
    public sealed class Window
    {
        private Window()
        {
        }

        public static Window Current { get; } = new Window();

        public CoreWindow CoreWindow { get; } = new CoreWindow();

        // Stand-in member for the host's part: the user resizes the window (sets Bounds, raises CoreWindow.SizeChanged).
        public void Resize(double width, double height)
        {
            CoreWindow.Resize(width, height);
        }
    }
}
