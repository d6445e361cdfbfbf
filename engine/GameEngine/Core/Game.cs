using System;
using System.Threading.Tasks;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Utils;
using Windows.UI.Xaml.Media;

namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// Creates the engine managers from a backend's factory and runs the frames: update the scene,
    /// draw it through the render manager, then draw the GUI controls.
    /// </summary>
    public abstract class Game : DisposableComponent
    {
        private readonly GameTime _time = new GameTime();

        /// <summary>
        /// Listeners that run when the app suspends; the game pauses after all their tasks complete.
        /// </summary>
        public event Func<Task> Suspending;

        public event Action Resuming;

        public bool IsInitialized { get; private set; }

        public bool IsPaused { get; private set; }

        public Scene Scene { get; private set; }

        protected void Initialize(IImplementationFactory factory, IRenderManager renderManager, GuiRenderingSystemTypes guiRenderingSystemType,
            Scene scene, EngineThreadLocation threadLocation, int soundSampleRate)
        {
            Scene = scene;

            EngineManagers.ImplementationFactory = factory;
            EngineManagers.Resources = new ResourceRegistry();
            EngineManagers.Display = new DisplayManager();
            EngineManagers.Scene = scene;
            EngineManagers.ShaderProvider = new Provider<object>(true, null);
            EngineManagers.GeometryProvider = factory.NewGeometryProvider();
            EngineManagers.Sounds = factory.NewSoundManager(soundSampleRate);
            EngineManagers.RenderManager = renderManager;
            renderManager.Initialize();
            var devices = renderManager.DevicesManager;
            devices.DeviceReset += (sender, args) => devices.Initialize();
            devices.Initialized += (sender, args) => RestoreDevice(devices);
            EngineManagers.Gui = factory.NewGuiRenderManager(guiRenderingSystemType);
            EngineManagers.Gui.Initialize(scene, renderManager);

            IsInitialized = true;
            CreateListeners();
        }

        /// <summary>
        /// After the device manager made a new device: the render targets re-create their views on it,
        /// then drawing resumes.
        /// </summary>
        private void RestoreDevice(IRenderDeviceManager devices)
        {
            if (!devices.IsRestoreDeviceNeeded)
                return;

            foreach (var camera in Scene.GetCameras())
                if (camera.Value.RenderTarget != EngineManagers.RenderManager.Target)
                    camera.Value.RenderTarget?.Reset(devices);
            EngineManagers.RenderManager.Target.Reset(devices);
            devices.DeviceStatusRestored();
        }

        public void Pause()
        {
            IsPaused = true;
            _time.Pause();
        }

        public void Resume()
        {
            IsPaused = false;
        }

        /// <summary>
        /// Starts the game loop: one frame per CompositionTarget.Rendering (the only thread location, MainThread).
        /// </summary>
        protected virtual void CreateListeners()
        {
            CompositionTarget.Rendering += OnRendering;
        }

        /// <summary>
        /// Stops the game loop.
        /// </summary>
        protected virtual void RemoveListeners()
        {
            CompositionTarget.Rendering -= OnRendering;
        }

        protected bool SuspendingHasListeners()
        {
            return Suspending != null;
        }

        /// <summary>
        /// Awaits the Suspending listeners one after another, then calls done.
        /// </summary>
        protected async void OnSuspending(Action done)
        {
            var listeners = Suspending;
            if (listeners != null)
            {
                foreach (Func<Task> listener in listeners.GetInvocationList())
                {
                    await listener();
                }
            }

            done();
        }

        protected void OnResuming()
        {
            Resuming?.Invoke();
        }

        protected override void DisposeInternal()
        {
            RemoveListeners();
            if (IsInitialized)
            {
                IsInitialized = false;
                EngineManagers.Gui.Dispose();
                EngineManagers.Sounds.Dispose();
                EngineManagers.ShaderProvider.Clear();
                EngineManagers.GeometryProvider.Clear();
                EngineManagers.RenderManager.Dispose();
            }

            base.DisposeInternal();
        }

        private void OnRendering(object sender, object e)
        {
            if (!IsPaused)
            {
                RunFrame();
            }
        }

        private void RunFrame()
        {
            _time.Update();
            Scene.Update(_time);
            EngineManagers.RenderManager.Draw(_time, Scene);
            EngineManagers.Gui.Draw(Scene.Controls);
        }
    }
}
