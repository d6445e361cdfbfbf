// Stand-in for the Windows Runtime (not the real one): media states and the per-frame Rendering event.
using System;
using System.Diagnostics;

namespace Windows.UI.Xaml.Media
{
    public enum MediaElementState
    {
        Closed = 0,
        Opening = 1,
        Buffering = 2,
        Playing = 3,
        Paused = 4,
        Stopped = 5,
    }

    public sealed class RenderingEventArgs
    {
        internal RenderingEventArgs(TimeSpan renderingTime)
        {
            RenderingTime = renderingTime;
        }

        public TimeSpan RenderingTime { get; }
    }

    public static class CompositionTarget
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        public static event EventHandler<object> Rendering;

        // Stand-in member for the host's part: one frame. Work posted to the dispatcher runs first, then Rendering.
        public static void RaiseRendering()
        {
            Window.Current.Dispatcher.RunPosted();
            Rendering?.Invoke(null, new RenderingEventArgs(_clock.Elapsed));
        }
    }
}
