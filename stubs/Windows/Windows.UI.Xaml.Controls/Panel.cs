// Stand-in for the Windows Runtime (not the real one): panels and their children.
using System.Collections.ObjectModel;

namespace Windows.UI.Xaml.Controls
{
    public sealed class UIElementCollection : Collection<UIElement>
    {
        internal UIElementCollection()
        {
        }
    }

    public class Panel : FrameworkElement
    {
        protected Panel()
        {
        }

        public UIElementCollection Children { get; } = new UIElementCollection();
    }

    public class SwapChainPanel : Panel
    {
        public float CompositionScaleX => 1;
        public float CompositionScaleY => 1;
    }
}
