/*
 * Front end of GUI drawing that the game calls each frame with the scene's controls. The explicit
 * Draw first checks whether anything changed since the last draw. If so, it invalidates every
 * registered rendering system, then hands over to the subclass's Draw. Subclasses register one
 * rendering system per type, and Initialize and Dispose are passed on to each.
 */
using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Gui.Controls;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes;

namespace Torrarex.GameEngine.Gui.Render
{
    public interface IGuiRenderManager : IDisposable
    {
        // Sized to the display by the rendering system.
        Control GuiRoot { get; }

        void Initialize(Scene scene, IRenderManager renderManager);

        // Draws the controls when they changed since the last draw.
        void Draw(List<IControl> controls);
    }

    public abstract class GuiRenderManager : IGuiRenderManager
    {
        /// <summary>
        /// Keyed by the system's type; registering a second system of the same type replaces the
        /// first.
        /// </summary>
        private readonly Dictionary<GuiRenderingSystemTypes, IGuiRenderingSystem> _systems = new Dictionary<GuiRenderingSystemTypes, IGuiRenderingSystem>();
        /// <summary>
        /// The list drawn last time, compared with each new list by reference and position.
        /// </summary>
        private readonly List<IControl> _drawnControls = new List<IControl>();

        protected GuiRenderManager(GuiRenderingSystemTypes renderingSystemType)
        {
            RenderingSystemType = renderingSystemType;
            // A new control starts dirty, so the first frame always counts as changed.
            GuiRoot = new Control();
        }

        public GuiRenderingSystemTypes RenderingSystemType { get; }

        public Control GuiRoot { get; }

        public virtual void Initialize(Scene scene, IRenderManager renderManager)
        {
            // Reaches only systems registered before it runs, so subclasses register before
            // calling this.
            foreach (var system in _systems.Values)
            {
                system.Initialize(scene);
            }
        }

        public abstract void Draw(List<IControl> controls);

        /// <summary>
        /// Callers holding IGuiRenderManager get change detection; a direct call to the public
        /// abstract Draw skips it.
        /// </summary>
        void IGuiRenderManager.Draw(List<IControl> controls)
        {
            if (CollectChanges(controls))
            {
                foreach (var system in _systems.Values)
                {
                    system.Invalidate();
                }
            }
            Draw(controls);
        }

        protected void RegisterRenderingSystem(IGuiRenderingSystem system)
        {
            _systems[system.Type] = system;
        }

        protected IGuiRenderingSystem GetRenderingSystem(GuiRenderingSystemTypes type)
        {
            _systems.TryGetValue(type, out var system);
            return system;
        }

        public void Dispose()
        {
            foreach (var system in _systems.Values)
            {
                system.Dispose();
            }
            _systems.Clear();
        }

        // True when the display size, the set of controls or any control changed; clears the controls' dirty flags.
        private bool CollectChanges(List<IControl> controls)
        {
            // The count check comes first, so once it fails the loop never reads past the end of
            // _drawnControls.
            bool changed = GuiRoot.Dirty || controls.Count != _drawnControls.Count;
            GuiRoot.Dirty = false;

            for (int i = 0; i < controls.Count; i++)
            {
                var control = controls[i];
                // Once a change is found the reference check stops. The loop still goes on so
                // every dirty flag is cleared and none forces a redraw next frame.
                if (!changed && !ReferenceEquals(control, _drawnControls[i]))
                {
                    changed = true;
                }
                if (control.Dirty)
                {
                    changed = true;
                    // Example: the same three controls as last frame, one dirty, gives true and
                    // clears that flag. The next frame gives false if nothing else changes.
                    control.Dirty = false;
                }
            }

            if (changed)
            {
                // The snapshot is a copy, so later edits to the caller's list are still caught.
                _drawnControls.Clear();
                _drawnControls.AddRange(controls);
            }
            return changed;
        }
    }
}
