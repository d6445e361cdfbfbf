/*
 * Declares the render manager, which draws a Scene into its back-buffer target, and the device
 * manager it exposes. The device manager raises Initialized and DeviceReset and reports whether a
 * lost device must be restored. The event-argument types carry a device status or a changed device
 * and context pair.
 */
using System;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.GameEngine.Scenes;

namespace Torrarex.GameEngine.Rendering
{
    public interface IRenderManager : IDisposable
    {
        IBackBufferRenderTarget Target { get; }
        IRenderDeviceManager DevicesManager { get; }

        // Creates the devices, the back buffer target, the providers, the loaders and the built-in shaders.
        void Initialize();
        void Draw(GameTime time, Scene scene);
        byte[] GetBackBufferImageData();
    }

    public interface IRenderDeviceManager
    {
        event EventHandler<EventArgs> Initialized;
        event EventHandler<DeviceStatusEventArgs> DeviceReset;

        bool IsRestoreDeviceNeeded { get; }

        void Initialize();
        void DeviceStatusRestored();
    }

    public class DeviceStatusEventArgs : EventArgs
    {
        public DeviceStatusEventArgs(Direct3DDeviceStatus status)
        {
            Status = status;
        }

        public Direct3DDeviceStatus Status { get; }
    }

    /// <summary>
    /// The device and context are type parameters, so this file names no concrete graphics API
    /// type.
    /// </summary>
    public class DeviceChangeEventArgs<TDevice, TContext> : EventArgs
    {
        public DeviceChangeEventArgs(TDevice device, TContext context)
        {
            Device = device;
            Context = context;
        }

        public TDevice Device { get; }
        public TContext Context { get; }
    }

    // Running statistics (ParticleRenderer adds the particles it draws).
    public static class Counters
    {
        /// <summary>
        /// A public static field, so one value is shared by every renderer in the process.
        /// </summary>
        public static int ParticlesDrawn;
    }
}
