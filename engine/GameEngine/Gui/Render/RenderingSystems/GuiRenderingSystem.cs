/*
 * A rendering system draws a list of controls for one backend type. The base class starts with
 * GuiGraphDirty set and sets it again on Invalidate, which the render manager calls when controls
 * changed. Only subclasses can clear it. It keeps one GUI renderer per request type and disposes
 * them all on Dispose.
 */
using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Gui.Controls;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Scenes;

namespace Torrarex.GameEngine.Gui.Render.RenderingSystems
{
    public enum GuiRenderingSystemTypes
    {
        Direct2D,
        Direct3D
    }

    public interface IGuiRenderingSystem : IDisposable
    {
        GuiRenderingSystemTypes Type { get; }
        bool GuiGraphDirty { get; }
        void Initialize(Scene scene);
        void Draw(List<IControl> controls);
        // The controls changed: the next Draw must redraw them.
        void Invalidate();
    }

    public abstract class GuiRenderingSystem : IGuiRenderingSystem
    {
        private readonly Dictionary<RendererTypes, IGuiRenderer> _renderers = new Dictionary<RendererTypes, IGuiRenderer>();

        protected GuiRenderingSystem(GuiRenderingSystemTypes type)
        {
            Type = type;
            // Starts dirty so the first Draw draws even without an Invalidate.
            GuiGraphDirty = true;
        }

        public GuiRenderingSystemTypes Type { get; }

        public bool GuiGraphDirty { get; protected set; }

        public abstract void Initialize(Scene scene);

        public abstract void Draw(List<IControl> controls);

        public void Invalidate()
        {
            GuiGraphDirty = true;
        }

        // Systems that cache per-request resources, or draw into a target of their own, override these.
        public virtual void ClearCache()
        {
        }

        public virtual void ClearRenderTarget()
        {
        }

        protected void RegisterGuiRenderer(IGuiRenderer renderer)
        {
            // Because the alias names share values, a renderer typed ImageRenderer lands in the
            // same slot as Image.
            _renderers[renderer.Type] = renderer;
        }

        protected IGuiRenderer GetRenderer(RendererTypes type)
        {
            // Returns null for a type with no registered renderer.
            _renderers.TryGetValue(type, out var renderer);
            return renderer;
        }

        public void Dispose()
        {
            DisposeManagedResources();
        }

        protected virtual void DisposeManagedResources()
        {
            foreach (var renderer in _renderers.Values)
            {
                renderer.Dispose();
            }
            // Emptied so GetRenderer returns null afterwards, never a disposed renderer.
            _renderers.Clear();
        }
    }
}
