using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Utils;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using System;
using Torrarex.SharpDXEngine.Rendering.Shaders;

namespace Torrarex.SharpDXEngine.Rendering.Materials
{
    /// <summary>
    /// A material. 
    /// </summary>
    public abstract class Material : IMaterialImplementation
    {
        /// <summary>
        /// The enabler.
        /// </summary>
        protected bool _Enabled;

        /// <summary>
        /// The is loaded.
        /// </summary>
        protected bool IsLoaded;

        /// <summary>
        /// The has load started.
        /// </summary>
        protected bool HasLoadStarted;

        /// <summary>
        /// Gets the shader effect used by the material
        /// </summary>
        /// <value>The effect.</value>
        public IShaderEffect Effect 
        {
            get; 
            
            protected set;
        }

        /// <summary>
        /// Prepares renderer for the draw.  You probably don't need to call this.
        /// </summary>
        /// <remarks>
        /// This call is normally made for you.  It is marked public in case a user is writing their own model <see cref="Model.Draw(IRenderer)" /> process.
        /// It sets up the shader so that it's ready to draw using the parameters in the _Material object.
        /// </remarks>
        /// <returns><c>true</c>, if PrepareDraw was set, <c>false</c> otherwise.</returns>
        /// <param name="renderer">Renderer.</param>
        public abstract bool PrepareDraw(IRenderer renderer, ShaderTechnique technique, RenderContext context);

        /// <summary>
        /// Gets a value indicating whether this <see cref="Material"/> is visible.
        /// </summary>
        /// <remarks>
        /// if IsVisible (inherited from IMaterial) is false, then the corresponding model will not be drawn.
        /// Models can be drawn in different ways, and thus the meaningfulness of this is up to the implementing Material visibility.
        ///  
        /// Subclasses may override and define their own criteria here, for example, requiring a texture to be visible.
        /// </remarks>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        public virtual bool IsVisible 
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Material" /> is enabled.
        /// </summary>
        /// <remarks>
        /// This value permanently enables or disables this material.  This value does not generally come into
        /// play when determining what model or subobj to render.  Use Visibility instead.
        /// Intended use is for when you have a static object (such as geometry) where you pre-create a material but don't want to actually use it until
        /// you're ready.
        /// This value can be queried by a model drawing its geometry to determine if it should draw this material.
        /// </remarks>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public virtual bool Enabled 
        {
            get
            {
                // A material without an effect reads as disabled, whatever was assigned.
                return _Enabled && (Effect != null);
            }

            set
            {
                if (_Enabled == value)
                {
                    return;
                }

                _Enabled = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance requires blending.
        /// </summary>
        /// <value><c>true</c> if this instance requires blending; otherwise, <c>false</c>.</value>
        public virtual bool RequiresBlending 
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Occurs when material changed.
        /// </summary>
        public event EventHandler<EventArgs> MaterialChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="Material" /> class.
        /// </summary>
        protected Material()
        {
            // _Enabled starts false, so this assignment goes through the setter and takes effect.
            Enabled = true;
        }

        /// <summary>
        /// Invokes MaterialChanged event.
        /// </summary>
        protected void InvokeMaterialChanged()
        {
            MaterialChanged.SafeInvoke(this);
        }

        /// <summary>
        /// Loads the Material
        /// </summary>
        /// <remarks>
        /// Loading a material may require loading up textures from the user storage, and lighting information (for example) may also require
        /// access to the user storage.  When a model is to load, it will in turn load its materials.
        /// </remarks>
        /// <param name="callback">Callback.</param>
        /// <Precondition>
        /// 1) Callback may be null, in which case no action will be taken.
        /// 2) Callback will be called only once no matter how many times Load is called for the same material, including previous calls to Load.  However, if Load has not been called, the Callback will never be called.
        ///    For example, if Load is called twice in a row, the first time the callback will be called, but the second (due to the material already being loaded) it is not called.  The second call merely returns.
        ///    Importantly, the callback will be called once per instance.  So if you use the same material for multiple different models, and Load is called for both of them, then depending on how
        ///    the two models are loaded, the callback may be called twice, and the material will have a reference count of two.
        /// </Precondition>
        /// <Postcondition>
        /// 1) According to loaded state, Load or callback will be called no matter what.
        /// </Postcondition>
        public void Load(MaterialCallback.Load callback = null)
        {
            // Set first, so texture or atlas paths assigned from now on are loaded right away
            // instead of waiting for LoadInternal.
            HasLoadStarted = true;

            // Once loaded, a later Load skips LoadInternal and calls the callback at once.
            if (IsLoaded)
            {
                LoadComplete(callback);
                return;
            }

            LoadInternal(callback);
        }

        protected virtual void LoadInternal(MaterialCallback.Load callback)
        {
            LoadComplete(callback);
        }

        protected void LoadComplete(MaterialCallback.Load callback)
        {
            // IsLoaded is set before the callback runs, so the callback already sees the material
            // as loaded.
            IsLoaded = true;
            if (callback != null)
            {
                callback(this);
            }
        }

        /// <summary>
        /// Sets the effect.
        /// </summary>
        /// <param name="effectType">Effect type.</param>
        protected void SetEffect(Type effectType)
        {
            // A null type clears the effect, which also makes Enabled false.
            if (effectType == null)
            {
                Effect = null;
                return;
            }
            else if(Effect != null && effectType == Effect.GetType())
            {
                return;
            }

            // The cast gives null if the provider returns something that is not an IShaderEffect.
            // Loading is started only when the effect is neither loaded nor loading.
            Effect = EngineManagers.ShaderProvider.GetObject(effectType) as IShaderEffect;
            if (Effect != null && !Effect.IsLoaded && !Effect.IsLoading)
            {
                Effect.Load(null);
            }
        }

        /// <summary>
        /// Reset this instance called when context lost.
        /// </summary>
        public virtual void Reset()
        {
        }
    }
}
