/*
 * Implements game setup and app lifecycle for a XAML swap-chain panel. The Initialize overloads
 * chain toward the full version, filling in the main thread, a 44100 Hz sample rate and no custom
 * sorter. Each overload throws if the game is already initialised. The full version builds the
 * render manager and hands it, the SharpDX factory and a new empty Scene to the base Game. Suspend
 * and resume events from the application are bridged to the game. Suspension pauses only after any
 * suspending handlers finish, and resume runs those steps in reverse.
 */
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Scenes;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.RenderLists;
using Torrarex.Win10.Core.GameRender;
using System;
using Windows.ApplicationModel;
using Windows.UI.Xaml;

namespace Torrarex.SharpDXEngine.Core
{
    /// <summary>
    /// Contains SharpDX implementation
    /// </summary>
    public partial class SwapChainPanelGame : Game
    {
        public void Initialize(IGameRenderer gameRenderer, GuiRenderingSystemTypes guiRenderingSystemType)
        {
            if (IsInitialized)
            {
                throw new Exception("Game is already initialized!");
            }

            Initialize(gameRenderer, guiRenderingSystemType, EngineThreadLocation.MainThread);
        }   

        public void Initialize(IGameRenderer gameRenderer, GuiRenderingSystemTypes guiRenderingSystemType, 
            EngineThreadLocation engineThreadLocation)
        {
            if (IsInitialized)
            {
                throw new Exception("Game is already initialized!");
            }

            Initialize(gameRenderer, guiRenderingSystemType, engineThreadLocation, 44100);
        }

        public void Initialize(IGameRenderer gameRenderer, GuiRenderingSystemTypes guiRenderingSystemType,
                       EngineThreadLocation engineThreadLocation, int soundSampleRate, IRenderNodeSorter nodeSorter = null)
        {           
            if (IsInitialized)
            {
                throw new Exception("Game is already initialized!");
            }

            // A sorter is passed only when supplied; otherwise the render manager's own
            // constructor default applies.
            var renderManager = (nodeSorter == null) ? new Windows8RenderManager(gameRenderer) : new Windows8RenderManager(gameRenderer, nodeSorter);
           
            base.Initialize(
                new SharpDXImplementationFactory(),
                renderManager,
                guiRenderingSystemType,
                new Scene(), /*default scene-node*/
                engineThreadLocation,
                soundSampleRate);
        }

        protected override void CreateListeners()
        {
            // The application lifecycle events are hooked before the base listeners are created.
            Application.Current.Suspending += new SuspendingEventHandler(this.HandleSuspending);
            Application.Current.Resuming += new EventHandler<Object>(this.HandleResuming);

            base.CreateListeners();
        }

        private void HandleSuspending(object sender, SuspendingEventArgs e)
        {
            // The deferral holds off suspension until Complete is called, so every path here must
            // end in CompleteSuspending.
            SuspendingDeferral deferral = e.SuspendingOperation.GetDeferral();

            // Perform suspension logic in the Game implementation handler            
            if (SuspendingHasListeners())
            {
                // Completion is handed to OnSuspending as a callback instead of running here, so
                // the deferral stays open until that callback is invoked.
                OnSuspending(() =>
                {
                    this.CompleteSuspending(deferral);
                });
            }
            else
            {
                this.CompleteSuspending(deferral);
            }
        }
        
        private void CompleteSuspending(SuspendingDeferral deferral)
        {
            Lifecycle.Suspend();

            // Pause game
            Pause();

            deferral.Complete();
        }

        /// <summary>
        /// Resume reverses the suspend order: listeners are notified, the game resumes, and then
        /// the lifecycle resumes.
        /// </summary>
        private void HandleResuming(object sender, Object e)
        {
            OnResuming();

            Resume();

            Lifecycle.Resume();
        }

        protected override void DisposeInternal()
        {
           // Listeners are removed before base disposal.
           RemoveListeners();

            base.DisposeInternal();
        }
    }
}
