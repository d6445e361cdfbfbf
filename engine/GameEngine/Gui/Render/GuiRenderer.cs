/*
 * Base for GUI renderers, each serving one RendererTypes value. Draw takes a render request and a
 * depth. ClearCache does nothing unless overridden. Dispose runs the overridable
 * DisposeManagedResources.
 */
using System;
using Torrarex.GameEngine.Gui.RenderRequests;

namespace Torrarex.GameEngine.Gui.Render
{
    public interface IGuiRenderer : IDisposable
    {
        RendererTypes Type { get; }
        void Draw(IRenderRequest request, float depth);
        void ClearCache();
    }

    public abstract class GuiRenderer : IGuiRenderer
    {
        protected GuiRenderer(RendererTypes type)
        {
            Type = type;
        }

        public RendererTypes Type { get; }

        public abstract void Draw(IRenderRequest request, float depth);

        // Renderers that cache per-request resources drop them here.
        public virtual void ClearCache()
        {
        }

        public void Dispose()
        {
            DisposeManagedResources();
        }

        protected virtual void DisposeManagedResources()
        {
        }
    }
}
