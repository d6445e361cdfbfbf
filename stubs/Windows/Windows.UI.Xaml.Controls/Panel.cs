// Stand-in for the Windows Runtime (not the real one): panels and their children.
using System.Collections.ObjectModel;

namespace Windows.UI.Xaml.Controls
{
    public class Panel : FrameworkElement
    {
        public Collection<UIElement> Children { get; } = new Collection<UIElement>();
    }

    public class SwapChainPanel : Panel
    {
    }
}
