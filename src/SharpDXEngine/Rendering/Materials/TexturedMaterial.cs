using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;
using Torrarex.Win10.Core.Utils;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Textures;
using System;
using SharpDX.Direct3D11;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.SharpDXEngine.Rendering.Shaders.Builtin;

namespace Torrarex.SharpDXEngine.Rendering.Materials
{
    /// <summary>
    /// Describes an entity that can both be textured and be used to render 3D models/meshs
    /// </summary>
    public class TexturedMaterial : BaseMaterial, ITexturedMaterialImplementation
    {
        /// <summary>
        /// The TextureFrame holds the area to draw into of the texture.  Except Receive calls, users do not set the texture frame.
        /// Users set up the TextureAtlas object.  
        /// </summary>
        private Rectangle TextureFrame;

        /// <summary>
        /// Determines if there was a frame already set for the texture atlas
        /// </summary>
        bool FrameSet;

        /// <summary>
        /// The texture.
        /// </summary>
        protected Texture2DResourcePackage _TexturePkg;

        /// <summary>
        /// The texture.
        /// </summary>
        protected string _TextureResPath;

        /// <summary>
        /// The texture atlas.
        /// </summary>
        protected string _TextureAtlasResPath;

        /// <summary>
        /// The shader resource view
        /// </summary>
        protected ShaderResourceView _ShaderResourceView;

        /// <summary>
        /// The texture atlas.
        /// </summary>
        protected TextureAtlasController _textureAtlas;

        /// <summary>
        /// The alpha enabled describes whether to use the Alpha data in the texture itself (PNG-24, for example), 
        /// or to ignore the Alpha, and use the value set.
        /// </summary>
        protected bool _textureAlphaEnabled;

        /// <summary>
        /// The alpha threshold.
        /// </summary>
        protected float _alphaThreshold;

        /// <summary>
        /// Whether vertex colors are used.
        /// </summary>
        private bool _UseVertexColors;

        /// <summary>
        /// Gets or sets the texture.
        /// </summary>
        /// <value>The texture.</value>
        public Texture2DResourcePackage TexturePkg
        {
            get
            {
                return _TexturePkg;
            }

            set
            {
                // MaterialChanged is raised here even when the same package is assigned again.
                SetTexturePkg(value);
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets the texture ResourceView for the material
        /// </summary>
        /// <value>The texture.</value>
        public ShaderResourceView ShaderResourceView
        {
            get
            {
                return _ShaderResourceView;
            }
        }

        /// <summary>
        /// Gets or sets the texture atlas.
        /// </summary>
        /// <value>The texture atlas.</value>
        public TextureAtlasController TextureAtlas
        {
            get
            {
                return _textureAtlas;
            }

            private set
            {
                if (_textureAtlas == value)
                {
                    return;
                }

                _textureAtlas = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [texture alpha enabled].
        /// </summary>
        /// <value><c>true</c> if [texture alpha enabled]; otherwise, <c>false</c>.</value>
        public bool TextureAlphaEnabled
        {
            get
            {
                return _textureAlphaEnabled;
            }

            set
            {
                if (_textureAlphaEnabled == value)
                {
                    return;
                }

                _textureAlphaEnabled = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets the alpha threshold.
        /// </summary>
        /// <value>The alpha threshold.</value>
        public float AlphaThreshold
        {
            get
            {
                return _alphaThreshold;
            }

            set
            {
                if (_alphaThreshold == value)
                {
                    return;
                }

                _alphaThreshold = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets the width of the frame.
        /// </summary>
        /// <value>The width of the frame.</value>
        public int TextureFrameWidth
        {
            get
            {
                // The cast drops any fractional part of the frame size.
                return (int)TextureFrame.Width;
            }
        }

        /// <summary>
        /// Gets the height of the frame.
        /// </summary>
        /// <value>The height of the frame.</value>
        public int TextureFrameHeight
        {
            get
            {
                return (int)TextureFrame.Height;
            }
        }

        /// <summary>
        /// Gets the width of the texture.
        /// </summary>
        /// <returns>The texture width.</returns>
        /// <value>The width of the texture.</value>
        public int TextureWidth
        {
            get
            {
                // Needs a texture package; with none set there is no frame to read.
                return (int)_TexturePkg.BaseFrame.Width;
            }
        }

        /// <summary>
        /// Gets the height of the texture.
        /// </summary>
        /// <returns>The texture height.</returns>
        /// <value>The height of the texture.</value>
        public int TextureHeight
        {
            get
            {
                return (int)_TexturePkg.BaseFrame.Height;
            }
        }

        /// <summary>
        /// Gets the sampler.
        /// </summary>
        /// <value>The sampler.</value>
        public TextureSampler Sampler 
        {
            get;
            
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TexturedMaterial" /> class.
        /// </summary>
        public TexturedMaterial()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TexturedMaterial" /> class.
        /// </summary>
        /// <param name="textureResPath">Texture res path.</param>
        public TexturedMaterial(string textureResPath)
            : this(textureResPath, new Color3(1.0f, 1.0f, 1.0f), 1.0f)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TexturedMaterial" /> class.
        /// </summary>
        /// <param name="textureResPath">Texture res path.</param>
        /// <param name="color">Color.</param>
        /// <param name="alpha">Alpha.</param>
        public TexturedMaterial(string textureResPath, Color3 color, float alpha)
            : this(textureResPath, color, alpha, BlendMode.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TexturedMaterial" /> class.
        /// </summary>
        /// <param name="textureResPath">Texture res path.</param>
        /// <param name="color">Color.</param>
        /// <param name="alpha">Alpha.</param>
        /// <param name="blendMode">Blend mode.</param>
        public TexturedMaterial(string textureResPath, Color3 color, float alpha, BlendMode blendMode)
        {
            // The order matters: Sampler must exist before anything reads it. With a null path
            // SetTexture returns at once, so the UpdateEffect below is what picks the effect; with
            // no package and no vertex colors that leaves Effect null.
            AlphaThreshold = 0.01f;
            TextureAlphaEnabled = false;
            DiffuseColor = color;
            Alpha = alpha;
            BlendMode = blendMode;
            Sampler = new TextureSampler();
            SetTexture(textureResPath);
            UpdateEffect();
        }

        protected override void LoadInternal(MaterialCallback.Load callback)
        {
            // Cleared so PrepareDraw reads the atlas frame once more after this load.
            FrameSet = false;

            // Atlas first, then texture, then the base step that loads the effect and marks the
            // material loaded. When the texture package arrives, SetTexturePkg already sees the
            // atlas and can give it the texture size.
            LoadTextureAtlas(
                () => LoadTexture(
                    m =>
                        {
                            base.LoadInternal(callback);
                        }));
        }

        protected void LoadTextureAtlas(System.Action callback)
        {
            if (_TextureAtlasResPath == null)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }

            // Meshes can get quite complex on disk and in memory - load from asset pipeline bundle
            EngineManagers.Resources.CreateResource(
                _TextureAtlasResPath,
                FileSource.AssetPipelineStorageFile, 
                (resId, res) =>
                    {
                        // If the path changed while this load ran, the result is ignored but the
                        // callback still runs so the load chain finishes.
                        if (_TextureAtlasResPath == resId)
                        {
                            var texAtlasPkg = res.Read<TextureAtlasResourcePackage>();

                            // SetTextureAtlas(string) creates the controller before it stores the
                            // path, so TextureAtlas is set whenever the path matches.
                            TextureAtlas.Initialize(texAtlasPkg.Data);
                            UpdateEffect();
                        }

                        if (callback != null)
                        {
                            callback();
                        }
                    }
            );
        }

        protected void LoadTexture(MaterialCallback.Load callback)
        {
            if (_TextureResPath == null)
            {
                if (callback != null)
                {
                    callback(this);
                }
                return;
            }

            // Meshes can get quite complex on disk and in memory - load from asset pipeline bundle
            EngineManagers.Resources.CreateResource(
                _TextureResPath,
                FileSource.AssetPipelineStorageFile, 
                (resId, res) =>
                    {
                        // A result for a path that was replaced in the meantime is dropped; the
                        // callback still runs.
                        if (_TextureResPath == resId)
                        {
                            var texturePkg = res.Read<Texture2DResourcePackage>();
                            SetTexturePkg(texturePkg);
                            UpdateEffect();
                        }

                        if (callback != null)
                        {
                            callback(this);
                        }
                    }
            );
        }

        /// <summary>
        /// Reset this instance called when context lost.
        /// </summary>
        public override void Reset()
        {
            // Reset looks the texture up again by path; it does nothing when there is no path or
            // the resource is not found.
            if (string.IsNullOrEmpty(_TextureResPath))
            {
                return;
            }

            var res = EngineManagers.Resources.GetResource(_TextureResPath);

            if(res != null)
            {
                var texturePkg = res.Read<Texture2DResourcePackage>();
                SetTexturePkg(texturePkg);
                UpdateEffect();
            }
        }

        /// <summary>
        /// Sets the texture.
        /// </summary>
        /// <param name="textureResPath">Texture res path.</param>
        public void SetTexture(string textureResPath)
        {
            // The first test covers two nulls or the same string instance, the second covers equal
            // strings.
            if (textureResPath == _TextureResPath
                || (textureResPath != null && textureResPath.Equals(_TextureResPath)))
            {
                return;
            }

            _TextureResPath = textureResPath;

            UpdateEffect();

            // The old package is dropped at once, so without vertex colors PrepareDraw refuses to
            // draw until the new texture arrives.
            SetTexturePkg(null);

            // Before Load starts, only the path is stored; LoadInternal picks it up later.
            if (!HasLoadStarted)
            {
                return;
            }

            LoadTexture(null);
        }

        /// <summary>
        /// Updates the texture and triggers load. Normally used when context lost to update path of texture res
        /// </summary>
        /// <param name="textureResPath">Texture res path.</param>
        public void UpdateTexture(string textureResPath)
        {
            // Unlike SetTexture, the same path is not skipped, so the texture is loaded again.
            _TextureResPath = textureResPath;

            UpdateEffect();

            SetTexturePkg(null);

            if (!HasLoadStarted)
            {
                return;
            }

            LoadTexture(null);
        }

        /// <summary>
        /// Update the specified texture
        /// </summary>
        /// <param name="texturePkg">Texture pkg.</param>
        private void SetTexturePkg(Texture2DResourcePackage texturePkg)
        {
            // The same package leaves the frame and the cached resource view as they are.
            if (_TexturePkg == texturePkg)
            {
                return;
            }

            _TexturePkg = texturePkg;

            if (_TexturePkg != null)
            {
                if (TextureAtlas == null)
                {
                    // Set the TextureFrame dimensions the texture might not have been set if no texture atlas exists
                    if (TextureFrame.Width == 0 && TextureFrame.Height == 0)
                    {
                        TextureFrame = new Rectangle(0, 0, _TexturePkg.BaseFrame.Width, _TexturePkg.BaseFrame.Height);
                    }
                }
                else
                {
                    // If this data is uniform data, we need to tell it what the texture dimensions are
                    // to determine how to break it up
                    if (TextureAtlas.Data is UniformTextureAtlasData)
                    {
                        (TextureAtlas.Data as UniformTextureAtlasData).SetTextureDimensions(
                            (int)_TexturePkg.BaseFrame.Width, 
                            (int)_TexturePkg.BaseFrame.Height);
                    }

                    // Calling this will set TextureFrame to default value (most likely) in case it's never called e.g. no changes
                    TextureAtlas.GetFrameRect(ref TextureFrame);
                }
            }

            UpdateEffect();

            // Cleared so PrepareDraw sees a new resource view and binds it, rebuilding the frame
            // when the package asks for that.
            _ShaderResourceView = null;
        }

        /// <summary>
        /// Gets the texture.
        /// </summary>
        /// <returns>The texture.</returns>
        public string GetTexture()
        {
            return _TextureResPath;
        }

        /// <summary>
        /// Gets the texture frame to grab for the drawing.
        /// </summary>
        /// <param name="frame">Frame within texture to grab.</param>
        public void GetTextureFrame(out Rectangle frame)
        {
            frame = TextureFrame;
        }

        /// <summary>
        /// Returns the texture for the layer.
        /// </summary>
        /// <returns>The texture.</returns>
        /// <param name="layer">Layer.</param>
        public Texture2DResourcePackage GetTexturePkg(int layer)
        {
            return _TexturePkg;
        }

        /// <summary>
        /// Sets the's texture's asset atlas.
        /// </summary>
        public void SetTextureAtlas(ITextureAtlasData data)
        {
            // The path is cleared so a pending path-based atlas load fails its id check and does
            // not touch this atlas.
            _TextureAtlasResPath = null;

            if(TextureAtlas != null)
            {
                TextureAtlas.FrameChanged -= TextureAtlasFrameChanged;
            }

            // Set to null to reset internal frame size to new texture, if texture already set.
            TextureAtlas = data != null ? new TextureAtlasController(data) : null;

            if (TextureAtlas != null)
            {
                TextureAtlas.FrameChanged += TextureAtlasFrameChanged;
                // The frame is refreshed at once; before the material is loaded this does nothing.
                TextureAtlasFrameChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the's texture's asset atlas.
        /// </summary>
        public void SetTextureAtlas(string textureAtlasDataResPath)
        {
            if (TextureAtlas != null)
            {
                TextureAtlas.FrameChanged -= TextureAtlasFrameChanged;
            }

            // Set to null to reset internal frame size to new texture, if texture already set.
            TextureAtlas = textureAtlasDataResPath != null ? new TextureAtlasController() : null;

            if (TextureAtlas != null)
            {
                TextureAtlas.FrameChanged += TextureAtlasFrameChanged;
                TextureAtlasFrameChanged(this, EventArgs.Empty);
            }

            // Set later in order to properly poke event to FrameChanged to update the material
            _TextureAtlasResPath = textureAtlasDataResPath;

            if (!HasLoadStarted)
            {
                return;
            }

            // If Load has already started, the atlas loads now; otherwise LoadInternal loads it.
            LoadTextureAtlas(null);
        }

        /// <summary>
        /// Sets the's texture's packed animation asset atlas.
        /// </summary>
        /// <param name="textureAtlasPath"></param>
        public void SetPackedAnimationTextureAtlas(string textureAtlasPath)
        {
            // The packed atlas does not use _TextureAtlasResPath, so a pending path-based load for
            // an older atlas is ignored.
            _TextureAtlasResPath = null;
            if (TextureAtlas != null)
            {
                TextureAtlas.FrameChanged -= TextureAtlasFrameChanged;
            }

            // Set to null to reset internal frame size to new texture, if texture already set.
            TextureAtlas = textureAtlasPath != null ? new TextureAtlasController() : null;

            if (TextureAtlas != null)
            {
                TextureAtlas.FrameChanged += TextureAtlasFrameChanged;
                TextureAtlasFrameChanged(this, EventArgs.Empty);
            }

            LoadPackedTextureAtlas(textureAtlasPath);
        }

        /// <summary>
        /// Loads the texture atlas for the given path.
        /// </summary>
        /// <param name="textureAtlasPath"></param>
        private void LoadPackedTextureAtlas(string textureAtlasPath)
        {
            if (textureAtlasPath == null)
            {
                return;
            }

            // The atlas this load is for; a later Set...TextureAtlas replaces TextureAtlas.
            var textureAtlas = TextureAtlas;

            // Meshes can get quite complex on disk and in memory - load from asset pipeline bundle
            EngineManagers.Resources.CreateResource(
                textureAtlasPath,
                FileSource.AssetPipelineStorageFile, 
                (resId, res) =>
                {
                    var texAtlasPkg = res.Read<TextureAtlasResourcePackage>();

                    textureAtlas.Initialize(texAtlasPkg.Data);
                    UpdateEffect();
                }
            );
        }

        /// <summary>
        /// Invoked when texture atlas is sent a FrameChanged notification.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void TextureAtlasFrameChanged(object sender, EventArgs args)
        {
            // Before loading, the frame is left alone; PrepareDraw takes it from the atlas once
            // the material is loaded.
            if (IsLoaded)
            {
                TextureAtlas.GetFrameRect(ref TextureFrame);
            }
        }

        /// <summary>
        /// Sets the size of the texture frame to grab for the drawing.
        /// </summary>
        /// <param name="frame">Frame within texture to grab.</param>
        public void SetTextureFrame(ref Rectangle frame)
        {
            TextureFrame = frame;
        }

        /// <summary>
        /// Sets the size of the texture frame to grab for the drawing.
        /// </summary>
        /// <param name="frame">Frame within texture to grab.</param>
        public void SetTextureFrame(Rectangle frame)
        {
            TextureFrame = frame;
        }

        /// <summary>
        /// Gets the shader resource view
        /// </summary>
        public ShaderResourceView GetShaderResourceView(int layer)
        {
            return _ShaderResourceView;
        }

        /// <summary>
        /// Gets a value indicating whether this instance requires blending.
        /// </summary>
        /// <value><c>true</c> if this instance requires blending; otherwise, <c>false</c>.</value>
        public override bool RequiresBlending 
        {
            get
            {
                // Texture alpha alone forces blending, so under None or Opaque the base
                // PrepareDraw picks AlphaBlend.
                return base.RequiresBlending || TextureAlphaEnabled;
            }
        }

        /// <summary>
        /// For cases where there's no texture, vertex colors can allow for the shader to draw using these instead of diffuse color
        /// </summary>
        /// <remarks>Intended usage is for debugging purposes</remarks>
        public bool UseVertexColors 
        {
            get
            {
                return _UseVertexColors;
            }

            set
            {
                if (_UseVertexColors == value)
                {
                    return;
                }

                _UseVertexColors = value;
                UpdateEffect();
            }
        }

        /// <summary>
        /// Determines if the given pixel in the texture is filled or not.  
        /// For example, if a coordinate is passed in and the full texture is 1024x1024, but the frame is 60x34, then 
        /// the pixel coordinates within the frame would be in the range 0-59, and 0-33.  These coordinates would then be translated
        /// normally to the indicated pixel coordinates, checked against the collision data, and the result returned.
        /// 
        /// Operates off the loaded texture pkg, regardless of whether or not it's still loading in time of call.  If not loaded, or there are otherwise
        /// no collisional data, it returns as if the pixel isn't filled (in the above example, the pixel is not filled).
        /// </summary>
        /// <remarks>
        /// This call operates off CPU data (RAM), and so is currently very slow for the way it's being used to determine mouse collisions.
        /// </remarks>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public bool IsPixelFilled(int x, int y)
        {
            // With no package, every pixel counts as not filled.
            if (_TexturePkg == null)
            {
                return false;
            }

            // Translate the coordinates upwards to the non-frame size - we'll check that
            x += (int)TextureFrame.X + (int)TexturePkg.BaseFrame.X;
            y += (int)TextureFrame.Y + (int)TexturePkg.BaseFrame.Y;
            return _TexturePkg.CheckCollisionBit(x, y);
        }

        /// <summary>
        /// Prepares renderer for the draw.  You probably don't need to call this.
        /// </summary>
        /// <remarks>
        /// This call is normally made for you.  It is marked public in case a user is writing their own model <see cref="Model.Draw(IRenderer)" /> process.
        /// It sets up the shader so that it's ready to draw using the parameters in the _Material object.
        ///
        /// This overridden function handles the process for drawing a textured object, with the guarantee that the shader effect is
        /// based on ShaderTexturedEffect.  This allows the texture to be switched around and contains the core process for doing do.
        /// </remarks>
        /// <returns><c>true</c>, if PrepareDraw was set, <c>false</c> otherwise.</returns>
        /// <param name="renderer">Renderer.</param>
        public override bool PrepareDraw(IRenderer renderer, ShaderTechnique technique, RenderContext context)
        {
            RenderStateManager state = context.State;

            // With vertex colors, drawing can go ahead without a texture.
            if (UseVertexColors == false)
            {
                // We're unable to draw anything without a texture
                if (_TexturePkg == null
                    || _TexturePkg.Texture == null)
                {
                    return false;
                }
            }

            if (_TexturePkg != null)
            {
                // The texture frame has not been set by calls from the user, and the resource view doesn't match
                // the one in our texture pkg (so we haven't built a frame for this yet - this is a valuable optimization)
                if (_TexturePkg.UpdateFrame && _ShaderResourceView != _TexturePkg.ShaderResourceView)
                {
                    TextureFrame = new Rectangle(0, 0, _TexturePkg.BaseFrame.Width, _TexturePkg.BaseFrame.Height);
                }
                _ShaderResourceView = _TexturePkg.ShaderResourceView;
                state.SetShaderResourceView(0, _ShaderResourceView);

                // Just once - check because right now we might be in the middle of loading
                if (TextureAtlas != null && !FrameSet)
                {
                    FrameSet = true;
                    TextureAtlas.GetFrameRect(ref TextureFrame);
                }

                state.TextureAddressMode = Sampler.AddressMode;
                state.TextureSmoothingMode = Sampler.Smoothing;
            }

            // The base sets the blend mode and always returns true.
            return base.PrepareDraw(renderer, technique, context);
        }

        /// <summary>
        /// Vertex colors without a package give ColoredEffect, and with one TexturedColoredEffect.
        /// A package alone gives TexturedEffect; anything else clears the effect.
        /// </summary>
        protected virtual void UpdateEffect()
        {
            // No texture pkg? Make colored
            if (UseVertexColors)
            {
                if (TexturePkg == null)
                {
                    if (Effect is ColoredEffect == false)
                    {
                        SetEffect(typeof(ColoredEffect));
                    }
                }
                else
                {
                    if (Effect is TexturedColoredEffect == false)
                    {
                        SetEffect(typeof(TexturedColoredEffect));
                    }
                }
            }
            else if (TexturePkg != null)
            {
                if (Effect is TexturedEffect == false)
                {
                    SetEffect(typeof(TexturedEffect));
                }
            }
            else
            {
                // No effect means Enabled is false and LoadInternal skips loading an effect.
                SetEffect(null);
            }
        }
    }
}
