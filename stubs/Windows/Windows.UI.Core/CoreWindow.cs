// Stand-in for the Windows Runtime (not the real one): the app's one window, 800x600 DIPs until resized.
using Windows.Foundation;

namespace Windows.UI.Core
{
    public enum CoreCursorType
    {
        Arrow = 0,
    }

    public sealed class CoreCursor
    {
        public CoreCursor(CoreCursorType type, uint id)
        {
            Type = type;
            Id = id;
        }

        public CoreCursorType Type { get; }
        public uint Id { get; }
    }

    /// <summary>
    /// These args carry nothing in the stub, unlike the Windows Runtime, whose args give the new
    /// Size; read Bounds instead.
    /// </summary>
    public sealed class WindowSizeChangedEventArgs
    {
        internal WindowSizeChangedEventArgs()
        {
        }
    }

    public sealed class CoreWindow
    {
        internal CoreWindow()
        {
        }

        public Rect Bounds { get; private set; } = new Rect(800, 600);
        public CoreDispatcher Dispatcher { get; } = new CoreDispatcher();
        public CoreCursor PointerCursor { get; set; }
        public bool Visible { get; private set; }

        public event TypedEventHandler<CoreWindow, WindowSizeChangedEventArgs> SizeChanged;

        public void Activate()
        {
            Visible = true;
        }

        internal void Resize(double width, double height)
        {
            Bounds = new Rect(width, height);
            SizeChanged?.Invoke(this, new WindowSizeChangedEventArgs());
        }
    }
}
