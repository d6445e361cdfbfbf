/*
 * Bundles the state that draw code shares during a frame: the device and state managers, the layer
 * and sort mode being drawn, a sprite batch controller, the active lights, and separate 2D and 3D
 * per-frame constants, each paired with its own dynamic constant buffer. Initialize builds every
 * owned object and must run before Dispose, which releases the objects and nulls them.
 */
using System;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.Win10.Core.Utils;
using SharpDX;
using Torrarex.SharpDXEngine.Rendering.Lights;
using Torrarex.SharpDXEngine.Rendering.Shaders;

namespace Torrarex.SharpDXEngine.Rendering.Core
{
    /// <summary>
    /// Proporciona acceso al sistema de dispositivos y estados (<see cref="RenderDeviceManager"/> y <see cref="RenderStateManager"/>) además de añadir el tracking del layer que está siendo pintado actualmente (<see cref="CurrentLayer"/>).
    /// </summary>
    public class RenderContext : IDisposable
    {
        /// <summary>
        /// Initialize does not assign either manager, so they must be set on the context before
        /// anything reads them.
        /// </summary>
        public RenderDeviceManager Devices;
        public RenderStateManager State;

        public int CurrentLayer;
        public DisplayDimensionMode CurrentSortMode;
        public SpriteBatchController SpriteBatch;

        public DynamicConstantBuffer<ConstantsPerFrame> ConstantBufferPerFrame2D { get; private set; }
        internal ConstantsPerFrame ConstantsPerFrame2D;

        public DynamicConstantBuffer<ConstantsPerFrame> ConstantBufferPerFrame3D { get; private set; }
        internal ConstantsPerFrame ConstantsPerFrame3D;

        public LightCollection ActiveLightCollection { get; private set; }

        public void Initialize()
        {
            ConstantsPerFrame2D = new ConstantsPerFrame();
            ConstantBufferPerFrame2D = new DynamicConstantBuffer<ConstantsPerFrame>();
            ConstantsPerFrame3D = new ConstantsPerFrame();
            ConstantBufferPerFrame3D = new DynamicConstantBuffer<ConstantsPerFrame>();
            ActiveLightCollection = new LightCollection();
            SpriteBatch = new SpriteBatchController();
            SpriteBatch.Initialize();
        }

        /// <summary>
        /// Expects Initialize to have run, and runs only once: each field is dereferenced before it
        /// is nulled, so a second call finds null fields.
        /// </summary>
        public void Dispose()
        {
            ConstantBufferPerFrame2D.Dispose();
            ConstantBufferPerFrame3D.Dispose();
            ActiveLightCollection.Dispose();
            SpriteBatch.Dispose();
            ConstantBufferPerFrame2D = null;
            ConstantBufferPerFrame3D = null;
            ActiveLightCollection = null;
            SpriteBatch = null;
        }
    }
}
