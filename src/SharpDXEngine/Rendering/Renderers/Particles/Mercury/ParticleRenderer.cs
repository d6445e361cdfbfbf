namespace Torrarex.SharpDXEngine.Rendering.Renderers.Particles.Mercury {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using GameEngine.Maths;
    using GameEngine.Rendering;
    using GameEngine.Particles.Mercury;
    using GameEngine.Particles.Mercury.Emitters;
    using Materials;
    using Core;
    using Shaders;
    using Win10.Core.Resources;
    using Win10.Core.Storage.Obsolete;
    using Win10.Core.Utils;

    /// <summary>
    /// Base for renderers that draw one ParticleEffect. It owns the emitter loading order and the
    /// per-emitter draw setup, and leaves geometry generation to RenderParticles.
    /// </summary>
    public abstract class ParticleRenderer : Renderer, IParticleEffectRenderer {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="maxParticles">Maximum number of particles.</param>
        protected ParticleRenderer(int maxParticles) {
            // This is only a starting size: loading an effect package can raise it but never lower
            // it.
            MaxParticles = maxParticles;
            // Render particles by default with certain settings
            CullMode = CullMode.None; // Particles are always billboarded so they face camera, hence backfaces must be rendered
            DepthBufferMode = DepthBufferUsage.On;
            RenderMode = SortMode = DisplayDimensionMode.Mode3D; // Particles live in the 3D world
        }

        /// <summary>
        /// Attaches emitter to the renderer.
        /// Do not use if SetParticleEffect method is used. Use directly ParticleEffect then.
        /// </summary>
        public void AddEmitter(AbstractEmitter emitter) {
            // The effect is created on the first added emitter, so AddEmitter works without
            // SetParticleEffect.
            ParticleEffect = ParticleEffect ?? new ParticleEffect(); // The effect the added emitters make up
            // The emitter joins the list only when the load callback fires, which may be on
            // another thread. The lock matches the one in DrawGeometry.
            LoadEmitter(emitter, false,
                (AbstractEmitter e) => { lock (ParticleEffect.Emitters) ((List<AbstractEmitter>)ParticleEffect.Emitters).Add(emitter); }); // Do not force load, renderer might not be loaded yet
        }

        /// <summary>
        /// Takes ownership of the effect instance.
        /// </summary>
        /// <param name="effect">Effect with emitters to be rendered.</param>
        public void SetParticleEffect(ParticleEffect effect) {
            ParticleEffect = effect;
            // Clearing the path makes LoadParticleEffect load these emitters directly instead of
            // reloading from a package.
            EffectResPath = null;
            // A null effect leaves the renderer with no effect and no load work.
            if (ParticleEffect == null) return;
            foreach (var emitter in (List<AbstractEmitter>)ParticleEffect.Emitters) {
                // Emitters are only initialised here unless the renderer is already loaded. Device
                // data otherwise waits for LoadInternalAsync.
                LoadEmitter(emitter, false, null);
            }

            if (IsLoaded)
                LoadParticleEffect();
        }

        /// <summary>
        /// The effect is built from the package when the renderer loads, or immediately if it is
        /// already loaded.
        /// </summary>
        public void SetParticleEffect(string effectResPath) {
            EffectResPath = effectResPath;
            ParticleEffect = null;
            if (IsLoaded)
                LoadParticleEffect();
        }

        /// <summary>
        /// Whether the renderer can be culled from current rendering set.
        /// Must be false for particles since they have to be sorted.
        /// </summary>
        public override bool Cullable => false;

        /// <summary>
        /// Loads renderer content.
        /// Also loads emitters into the renderer.
        /// </summary>
        protected override async Task LoadInternalAsync() {
            // First initialise the effect
            if (EffectResPath != null || ParticleEffect != null) {
                // The completion callback may run synchronously inside LoadParticleEffect or later
                // on another thread. The flag avoids waiting in the first case.
                using (var loadFinished = new ManualResetEvent(false)) {
                    var completed = false;
                    LoadParticleEffect(() => {
                        loadFinished.Set(); // Before completed: once completed is seen, the event may be disposed
                        completed = true;
                    });
                    if (!completed) {
                        // The wait runs on a pool thread so the awaiting caller is not blocked.
                        await Task.Run(() => loadFinished.WaitOne());
                    }
                }
            }

            // Then load the renderer itself
            await base.LoadInternalAsync();
        }

        /// <summary>
        /// Sets up loading of the particle effect data from package.
        /// </summary>
        /// <param name="callback">Triggered after the loading is fully complete.</param>
        private void LoadParticleEffect(Action callback = null) {
            // Without a path, the emitters of the effect given to SetParticleEffect are loaded as
            // they are.
            if (EffectResPath == null) {
                LoadEmitters(callback);
                return;
            }

            // Effect resource path is in the package
            GameEngine.Core.EngineManagers.Resources.CreateResourceWithOptions(EffectResPath, EffectResPath,
                typeof(ParticleEffectResourceLoader),
                new ParticleEffectLoadingOptions { MaxParticles = MaxParticles }, FileSource.Asset,
                (rId, resHandle) => {
                    // Load actual particle effect information
                    var pkg = resHandle.Read<ParticleEffectResourcePackage>();
                    // The buffer size grows to what the package needs, e.g. 2000 and a package of
                    // 5000 gives 5000. The effect is loaded before base.LoadInternalAsync, so the
                    // raised value is in place before the renderer's own loading runs.
                    MaxParticles = Math.Max(MaxParticles, pkg.MaxParticles);

                    // Per-renderer settings below are written to this copy, not to pkg.Effect.
                    var effect = pkg.Effect.DeepCopy();
                    foreach (var emitter in (List<AbstractEmitter>)effect.Emitters) {
                        emitter.Construct();
                        // Force the emitter to use the same asset prefix as it was in duration calculation
                        // for compatibility / performance reasons
                        emitter.ForceAssetPrefix = pkg.ForceAssetPrefix;
                        emitter.ParticleTextureAssetGroup = ResourcePath.GetGroup(rId);
                    }
                    // This also sets EffectResPath to null, so later calls take the direct emitter
                    // branch.
                    SetParticleEffect(effect);
                    
                    // Now that the actual emitters are built, also load them into the VRAM for this renderer
                    LoadEmitters(callback);
                });
        }

        /// <summary>
        /// Loads emitters into the VRAM. One by one aynchronously.
        ///
        /// Note that emitters can be loaded only after the renderer is loaded,
        /// as emitters rely on the vertex and index buffers allocated on the device.
        /// </summary>
        /// <param name="callback">Triggered after all emitters are loaded.</param>
        private void LoadEmitters(Action callback) {
            // With no emitters the callback fires at once and the loop below does nothing.
            int loadRemaining = ParticleEffect.Emitters.Count;
            if (loadRemaining == 0) callback.SafeInvoke();

            // Can't use cs-async-await style, because load emitter uses lambda for callback from another
            // thread that will not be awaited
            foreach (var em in ParticleEffect.Emitters) {
                LoadEmitter(em, true, (e) => {
                    // Callbacks arrive on other threads, so the count is decremented atomically.
                    // Only the last one fires the callback, exactly once.
                    if (Interlocked.Decrement(ref loadRemaining) == 0) { // emitters load on other threads
                        callback.SafeInvoke();
                    }
                });
            }
        }

        /// <summary>
        /// Loads emitter into the VRAM.
        /// </summary>
        /// <param name="emitter">Emitter to load into renderer memory.</param>
        /// <param name="forceLoad">Whether to force emitter data load even before the renderer is initially loaded.</param>
        /// <param name="callback">Asynchronous callback after load from device emitter is done. Not triggered if the data fail to load and the GPU memory load is skipped.
        ///                        Warning: it's triggered on a different thread!</param>
        private void LoadEmitter(AbstractEmitter emitter, bool forceLoad, Action<AbstractEmitter> callback) {
            // Initialise runs once per emitter, even if the emitter is loaded again.
            if (!emitter.Initialised)
                emitter.Initialise();
            // When content is not loaded, the callback still fires, so pending counts and list
            // additions go ahead.
            if (IsLoaded || forceLoad)
                emitter.LoadContent(callback);
            else
                callback.SafeInvoke(emitter);
        }

        /// <summary>
        /// Draws the geometry of the particles.
        /// All the shader variables to be set by emitters should be set here.
        /// The geometry can be then rendered onto screen.
        /// </summary>
        /// <param name="material">Material of the particles.</param>
        /// <param name="technique">Technique to use to render the geometry.</param>
        /// <param name="context">Render context.</param>
        protected override void DrawGeometry(IMaterialImplementation material, ShaderTechnique technique,
            RenderContext context) {
            Matrix baseMatrix = Transform;
            // Final world matrices of proxies are only refreshed when proxies exist and the
            // renderer has a non-identity transform. RenderParticles reads FinalWorld only in that
            // case.
            if (ParticleEffect.Proxies != null && baseMatrix != Matrix.Identity) {
                ParticleEffect.SetFinalWorld(ref baseMatrix);
            }
            lock (ParticleEffect.Emitters) // Emitters added after load join the list from another thread
            foreach (var emitter in (List<AbstractEmitter>)ParticleEffect.Emitters) {
                // An empty emitter must be skipped: RenderParticles handles the iterator's first
                // particle before checking for more.
                if (!(emitter.Material is ITexturedMaterialImplementation emMaterial)
                    || emMaterial.TexturePkg == null
                    || emitter.ActiveParticlesCount == 0)
                    continue;
                // Any failed step skips only this emitter. Device state is applied after both
                // material and effect have set it.
                if (!emMaterial.PrepareDraw(this, technique, context))
                    continue;
                if (!emMaterial.Effect.Apply(this, emMaterial, technique, context))
                    continue;
                context.State.Apply(context.Devices);

                // Counted before drawing, so quads dropped for lack of buffer space are still
                // counted.
                Counters.ParticlesDrawn += emitter.ActiveParticlesCount;

                var data = emitter.Particles;
                // The iterator covers ActiveParticlesCount particles starting at ActiveIndex
                // within Budget.
                var it = new ParticleIterator(data, emitter.Budget, emitter.ActiveIndex, emitter.ActiveParticlesCount);

                RenderParticles(emitter, emMaterial, ref it, context);
            }
        }

        /// <summary>
        /// Renders single emitter with this renderer.
        /// I.e. geometries and indices are actually generated and fed to the device by DrawGeometry.
        /// </summary>
        /// <param name="emitter">Emitter to render.</param>
        /// <param name="material">Material of the particles.</param>
        /// <param name="iterator">Readonly incremental particle iterator to go through all active particles.</param>
        /// <param name="context">Renderer context.</param>
        protected abstract void RenderParticles(AbstractEmitter emitter, ITexturedMaterialImplementation material,
            ref ParticleIterator iterator, RenderContext context);

        /// <summary>
        /// One input layout serves the whole renderer, so the first emitter's material effect
        /// stands in for all. It returns null when there is no emitter to take it from.
        /// </summary>
        protected override IShaderEffect GetEffectForInputLayout(IMaterialImplementation material) {
            // Particles use different shader for different textures
            // That's why they need to save the texture before this method is called
            // (i.e. before Draw method is called)

            // Ineffective solution is to use the default material (since we don't know for what particle to get right material)
            // More effective solution would be to use renderer per effect, but not per emitter
            if (ParticleEffect == null || ParticleEffect.Emitters.Count == 0 || !(ParticleEffect.Emitters[0].Material is IMaterialImplementation emMat))
                return null;
            return emMat.Effect;
        }

        /// <summary>
        /// Associated effect.
        /// </summary>
        public ParticleEffect ParticleEffect { get; private set; }

        /// <summary>
        /// Maximum number of particles.
        /// Renderer uses this to compute and bake the largest buffer size.
        /// </summary>
        public int MaxParticles { get; private set; }

        /// <summary>
        /// Path to the effect.
        /// </summary>
        private string EffectResPath;
    }
}
