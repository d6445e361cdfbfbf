// Stand-in for the Windows Runtime (not the real one): the XAML element bases and routed event types.
using System;
using Windows.UI.Core;

namespace Windows.UI.Xaml
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public delegate void ExceptionRoutedEventHandler(object sender, ExceptionRoutedEventArgs e);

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

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; }
    }

    public class DependencyObject
    {
        public CoreDispatcher Dispatcher => Window.Current.Dispatcher;
    }

    public class UIElement : DependencyObject
    {
    }

    // Layout stand-in: an element without an explicit Width/Height fills the window.
    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double ActualWidth => double.IsNaN(Width) ? Window.Current.CoreWindow.Bounds.Width : Width;
        public double ActualHeight => double.IsNaN(Height) ? Window.Current.CoreWindow.Bounds.Height : Height;
    }
}
