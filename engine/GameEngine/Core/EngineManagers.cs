/*
 * Global access point to the running game's managers. Game.Initialize assigns every one of these
 * properties in a single pass, and only code in this assembly can set them. Before that call each
 * property reads as null. When the game is disposed, several managers are disposed or cleared, but
 * the properties keep pointing at them.
 */
using System;
using Torrarex.GameEngine.Gui.Render;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes;
using Torrarex.GameEngine.Sounds;
using Torrarex.Win10.Core.Resources;

namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// The running game's managers, filled by Game.Initialize.
    /// </summary>
    public static class EngineManagers
    {
        public static IImplementationFactory ImplementationFactory { get; internal set; }

        public static ResourceRegistry Resources { get; internal set; }

        public static IRenderManager RenderManager { get; internal set; }

        public static ISoundManager Sounds { get; internal set; }

        public static IGuiRenderManager Gui { get; internal set; }

        public static Provider<object> GeometryProvider { get; internal set; }

        public static Provider<object> ShaderProvider { get; internal set; }

        public static DisplayManager Display { get; internal set; }

        public static Scene Scene { get; internal set; }

        public static void GarbageCollect()
        {
            // WaitForPendingFinalizers blocks until the finalizers queued by this collection have
            // run, so their cleanup is finished when the method returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
