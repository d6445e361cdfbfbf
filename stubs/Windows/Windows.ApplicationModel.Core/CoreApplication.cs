// Stand-in for the Windows Runtime (not the real one): the app's single main view.
using Windows.UI.Core;
using Windows.UI.Xaml;

namespace Windows.ApplicationModel.Core
{
    public static class CoreApplication
    {
        public static CoreApplicationView MainView { get; } = new CoreApplicationView();
    }

    public sealed class CoreApplicationView
    {
        internal CoreApplicationView()
        {
        }

        public CoreWindow CoreWindow => Window.Current.CoreWindow;
        public CoreDispatcher Dispatcher => CoreWindow.Dispatcher;
    }
}
