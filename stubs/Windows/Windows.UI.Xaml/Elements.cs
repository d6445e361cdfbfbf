// Stand-in for the Windows Runtime (not the real one): the XAML element bases and routed event types.
using Windows.UI.Core;

namespace Windows.UI.Xaml
{
    public class RoutedEventArgs
    {
    }

    public sealed class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        internal ExceptionRoutedEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }

    public class UIElement
    {
        public CoreDispatcher Dispatcher => Window.Current.CoreWindow.Dispatcher;
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }
    }
}
