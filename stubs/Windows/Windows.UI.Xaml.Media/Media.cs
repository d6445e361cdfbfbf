// Stand-in for the Windows Runtime (not the real one): media states and the per-frame Rendering event.
using System;

namespace Windows.UI.Xaml.Media
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Playing,
        Paused,
        Stopped,
    }

    public static class CompositionTarget
    {
        public static event EventHandler<object> Rendering;

        // Stand-in member for the host's part: one frame. Work posted to the dispatcher runs first, then Rendering.
        public static void RaiseRendering()
        {
            Window.Current.CoreWindow.Dispatcher.RunPosted();
            Rendering?.Invoke(null, null);
        }
    }
}
