using Torrarex.GameEngine.Gui.Render;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Maths;
using Torrarex.SharpDXEngine.Rendering.Core;

namespace Torrarex.SharpDXEngine.Gui.D3DRenderingSystem
{
    /// <summary>
    /// A GUI renderer of the Direct3D GUI system: it draws requests with the engine's renderers and materials
    /// through the render context, placing each with the request's world matrix.
    /// </summary>
    public abstract class Sdx3DRendererBase : GuiRenderer
    {
        protected RenderContext Context;

        protected Matrix World;

        protected Sdx3DRendererBase(RendererTypes type, RenderContext context) : base(type)
        {
            Context = context;
            World = Matrix.Identity;
        }
    }
}
