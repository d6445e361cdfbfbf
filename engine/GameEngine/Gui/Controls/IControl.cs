using System.Collections.Generic;
using Torrarex.GameEngine.Gui.RenderRequests;

namespace Torrarex.GameEngine.Gui.Controls
{
    public interface IControl
    {
        // Set when a property changes; the GUI render manager clears it when it redraws.
        bool Dirty { get; set; }

        List<IRenderRequest> GetRenderRequests();
    }

    // Named by an alias in the 2D rectangle renderer; requests carry Rendering.BlendMode.
    public enum BlendMode
    {
    }
}
