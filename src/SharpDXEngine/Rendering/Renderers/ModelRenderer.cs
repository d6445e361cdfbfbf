/*
 * Renderers here hold a piece of geometry, push their device states and issue its draw call. The
 * abstract Renderer is the core: Load awaits LoadInternalAsync, then takes geometry from the
 * subclass's InitializeGeometry. Draw runs PreDraw, DrawGeometry and PostDraw in that order.
 * PreDraw fetches an input layout from a static cache shared by all renderers, fills the
 * RenderStateManager and applies it. ModelRenderer takes its geometry from a model resource
 * package, the sprite renderers draw one six-vertex quad chosen by flip flags, and the trail
 * renderers rebuild a dynamic vertex buffer from their trail points on every draw.
 */
namespace Torrarex.SharpDXEngine.Rendering.Renderers
{
    using Torrarex.GameEngine.Core;
    using Torrarex.GameEngine.Rendering;
    using Torrarex.GameEngine.Rendering.Models;
    using Torrarex.GameEngine.Resources;
    using Torrarex.SharpDXEngine.Rendering.Core;
    using Torrarex.SharpDXEngine.Rendering.Geometry;
    using Torrarex.SharpDXEngine.Rendering.Materials;
    using Torrarex.SharpDXEngine.Rendering.Models;
    using Torrarex.SharpDXEngine.Rendering.Shaders;
    using Torrarex.Win10.Core.Resources;

    using SharpDX.Direct3D11;

    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using CullMode = Torrarex.GameEngine.Rendering.CullMode;

    public class ModelRenderer : Renderer, IModelRenderer
    {
        /// <summary>
        /// Stored by SetModel alongside the handle and package.
        /// </summary>
        private Model Model;
        protected ResourceHandle ModelHandle;
        /// <summary>
        /// Must be set through SetModel before Load, because InitializeGeometry reads Geometry from
        /// it.
        /// </summary>
        protected ModelResourcePackage ModelPkg;

        #region Constructor
        public ModelRenderer() : base()
        {
            // Both rendering and sorting treat models as 3D content.
            RenderMode = DisplayDimensionMode.Mode3D;
            SortMode = DisplayDimensionMode.Mode3D;
        }
        #endregion

        #region Public Methods

        // Sets the model.
        public void SetModel(ResourceHandle modelResource)
        {
            ModelHandle = modelResource;
            ModelPkg = modelResource.Read<ModelResourcePackage>();
            Model = ModelPkg.Model;
        }
        #endregion


        // Sets the hardware representation for the geometry.
        protected override IGeometry InitializeGeometry()
        {
            return ModelPkg.Geometry;
        }


        public override void Dispose()
        {
            // The geometry belongs to the model's resource package, shared by every renderer of the model.
            Geometry = null;
            // With Geometry already null, the base skips disposing it and only disposes and
            // empties the static input layout cache.
            base.Dispose();
        }
    }


    public abstract class Renderer : IRenderer, IDisposable
    {
        #region Private/Protected Fields
        /// <summary>
        /// Null until Load finishes and again after Dispose; GetBoundingBox falls back to an empty
        /// box while it is null.
        /// </summary>
        protected IGeometry Geometry;
        /// <summary>
        /// Static, so layouts are shared by every renderer instance; the key is the effect's type
        /// name plus the vertex description name.
        /// </summary>
        private static Dictionary<string, InputLayout> CachedInputLayouts;

        // Note:  _DepthBufferMode instead of DepthBufferMode is used because subclasses may override this defualt with different behavior or
        //        hard-coded depth buffer usage.
        protected DepthBufferUsage _DepthBufferMode;
        protected abstract IGeometry InitializeGeometry();
        #endregion


        #region Public Properties
        public bool Dirty { get; set; }
        /// <summary>
        /// True by default; Trail3DRenderer overrides it to return false.
        /// </summary>
        public virtual bool Cullable { get { return true; } }
        public DisplayDimensionMode RenderMode { get; set; }
        public DisplayDimensionMode SortMode { get; set; }
        public int Layer { get; set; }
        public bool ForceOpaqueSort { get; set; }
        public InputLayout InputLayout { get; protected set; }
        /// <summary>
        /// Virtual so sprite and 2D trail renderers can clear their automatic depth-mode flag when
        /// a caller assigns a mode explicitly.
        /// </summary>
        public virtual DepthBufferUsage DepthBufferMode { get { return _DepthBufferMode; } set { _DepthBufferMode = value; } }
        public byte StencilBufferReference { get; set; }
        public StencilBufferWrite StencilBufferWriteMode { get; set; }
        public StencilBufferTest StencilBufferTestMode { get; set; }
        public bool ColorWriteEnabled { get; set; }
        public CullMode CullMode { get; set; }
        public GameEngine.Maths.Matrix Transform { get; protected set; }
        public bool IsLoaded { get; private set; }
        public uint MaskId { get; set; }
        public uint TargetMaskId { get; set; }
        #endregion


        #region Constructors
        protected Renderer() : base()
        {
            // The input layout cache is static and should only be instantiated the first time a renderer is created.
            if (CachedInputLayouts == null)
            {
                CachedInputLayouts = new Dictionary<string, InputLayout>();
            }

            // This goes through the virtual property, so a subclass setter runs here before the
            // subclass constructor body; SpriteRenderer and Trail2DRenderer therefore set their
            // auto flags back to true afterwards.
            DepthBufferMode = DepthBufferUsage.ReadWrite;
            CullMode = CullMode.Back;
            StencilBufferWriteMode = StencilBufferWrite.Off;
            StencilBufferTestMode = StencilBufferTest.Off;
            StencilBufferReference = 0;
            ColorWriteEnabled = true;
            IsLoaded = false;
            Transform = GameEngine.Maths.Matrix.Identity;
        }
        #endregion

        #region Public Methods
        // Gets the renderer's bounding box.
        public void GetBoundingBox(out GameEngine.Maths.BoundingBox boundingBox)
        {
            // Before Load, or after Dispose, there is no geometry to measure, so a default box is
            // returned.
            if (Geometry != null)
            {
                Geometry.GetBoundingBox(out boundingBox);
            }
            else
            {
                boundingBox = new GameEngine.Maths.BoundingBox();
            }
        }


        public void UpdateTransform(ref GameEngine.Maths.Matrix sceneTransform)
        {
            Transform = sceneTransform;
        }


        // Loads the renderer and any dependent resources.
        public async void Load(RendererCallback.Load callback = null)
        {
            // Subclass loading is awaited first so InitializeGeometry can rely on whatever it
            // prepared.
            await LoadInternalAsync();

            // Because Load is async void, callers cannot await it; completion is visible only
            // through IsLoaded or the callback.
            Geometry = InitializeGeometry();
            // Set only after Geometry is assigned, so IsLoaded true means Draw has geometry to
            // use.
            IsLoaded = true;

            if (callback != null)
            {
                callback(this);
            }
        }


        protected virtual Task LoadInternalAsync()
        {
            // The default has nothing extra to load and returns an already completed task.
            return Task.FromResult(0);
        }


        // Draws the renderer with the specified material.
        public void Draw(IMaterial material, ShaderTechnique technique, RenderContext context)
        {
            // Only IMaterialImplementation exposes the Effect and RequiresBlending members used
            // below, so any other material type throws.
            if (!(material is IMaterialImplementation))
            {
                throw new Exception("Material must implement IMaterialImplementation");
            }

            IMaterialImplementation materialImpl = material as IMaterialImplementation;

            // If PreDraw returns false, neither DrawGeometry nor PostDraw runs, and the frame
            // simply skips this renderer.
            if (PreDraw(materialImpl, technique, context))
            {
                DrawGeometry(materialImpl, technique, context);
                PostDraw(technique, context);
            }
        }


        // Sets rendering states on the device in preparation for the draw call.
        protected virtual bool PreDraw(IMaterialImplementation material, ShaderTechnique technique, RenderContext context)
        {
            // A null layout means the effect is missing or not yet loaded; the draw is skipped
            // rather than failing.
            InputLayout = GetVertexLayout(material, technique, context.Devices);

            if (InputLayout == null)
            {
                return false;
            }

            // States are only recorded on the manager here; nothing reaches the device until
            // Apply.
            RenderStateManager stateManager = context.State;
            stateManager.CullMode = CullMode;
            stateManager.StencilBufferWriteMode = StencilBufferWriteMode;
            stateManager.StencilBufferTestMode = StencilBufferTestMode;
            stateManager.StencilBufferReference = StencilBufferReference;
            stateManager.ColorWriteEnabled = ColorWriteEnabled;
            stateManager.InputLayout = InputLayout;
            // Runs after the other assignments so overrides can adjust the depth mode in the same
            // state object before it is applied.
            SetDepthBufferMode(material, stateManager);
            Geometry.PreDraw(context);
            // Applied last so every assignment above, including the depth mode and input layout,
            // is submitted in one call.
            stateManager.Apply(context.Devices);

            return true;
        }


        // Custom draw calls should override this function.
        protected virtual void DrawGeometry(IMaterialImplementation material, ShaderTechnique technique, RenderContext context)
        {
            Geometry.Draw(context);
        }


        protected virtual void SetDepthBufferMode(IMaterialImplementation material, RenderStateManager renderState)
        {
            // The base copies the property as is; SpriteRenderer and Trail2DRenderer may instead
            // derive the mode from the material's blending.
            renderState.DepthBufferMode = DepthBufferMode;
        }


        // Any final draw call should be issued here.  Plugins can choose to overload this method to ensure some behavior occurs after the 
        // renderer has been drawn.
        protected virtual void PostDraw(ShaderTechnique technique, RenderContext context)
        {
        }


        // Gets a compatible input layout from the vertex input description and the shader to render.
        protected InputLayout GetVertexLayout(IMaterialImplementation material, ShaderTechnique technique, RenderDeviceManager deviceManager)
        {
            IShaderEffect effect = GetEffectForInputLayout(material);

            if (effect == null || !effect.IsLoaded)
            {
                return null;
            }

            // The technique is not part of the key, so the first technique used with an effect
            // type and vertex description supplies the bytecode for the layout that all later
            // lookups share.
            string key = effect.GetType() + "-" + Geometry.VertexDesc.Name;

            if (CachedInputLayouts.ContainsKey(key))
            {
                return CachedInputLayouts[key];
            }

            InputLayout inputLayout = null;

            try
            {
                // Building the layout checks the vertex description's input elements against the
                // vertex shader bytecode for the given technique.
                inputLayout = new InputLayout(deviceManager.Device3D, effect.GetVertexShader(technique).Bytecode, Geometry.VertexDesc.InputElements);
                CachedInputLayouts[key] = inputLayout;
            }
            catch (Exception ex)
            {
                // On failure nothing is cached; the key in the message identifies the effect and
                // vertex description pair.
                throw new InvalidOperationException("The input layout " + key + " could not be created: " + ex.Message, ex);
            }

            return inputLayout;
        }


        /// Any renderer that performs pre-processing of its shader should override this method and provide an additional effect to be used for fetching an input layout.
        protected virtual IShaderEffect GetEffectForInputLayout(IMaterialImplementation material)
        {
            // The default uses the material's own effect.
            return material.Effect;
        }


        public virtual void Dispose()
        {
            if (Geometry != null)
            {
                Geometry.Dispose();
                Geometry = null;
            }

            // The cache is static, so this disposes and clears layouts for every renderer; any
            // later PreDraw rebuilds them on demand.
            if (CachedInputLayouts != null)
            {
                foreach (KeyValuePair<string, InputLayout> kvPair in CachedInputLayouts)
                {
                    kvPair.Value.Dispose();
                }

                CachedInputLayouts.Clear();
            }
        }
        #endregion


        // Sets the depth buffer mode.  Plugins and renderers that override this method  should only modify the renderState and then call
        // the base implementation if the depth buffer mode must be changed in the state manager.  The base implementaiton performs the 
        // necessary 'DepthBufferMode' assignment last.
        
    }


    public class SpriteRenderer : Renderer, IDepthRenderer, ISpriteRenderer
    {
        /// <summary>
        /// Starts true and is cleared by any explicit DepthBufferMode assignment after
        /// construction.
        /// </summary>
        private bool _autoSetDepthBufferMode; // True after setting DepthBufferMode if we should choose the buffer mode automatically.

        #region General Public Methods
        public float Depth { get; set; }


        public bool BatchingEnabled { get; protected set; }


        public SpriteFlip Flip { get; set; }


        public override DepthBufferUsage DepthBufferMode { get { return _DepthBufferMode; } set { _DepthBufferMode = value; _autoSetDepthBufferMode = false; } }
        #endregion

        public SpriteRenderer() : base()
        {
            // Sprites render and sort as 2D unless a subclass such as Sprite3DRenderer changes it.
            RenderMode = SortMode = DisplayDimensionMode.Mode2D;

            // Must follow the base constructor, whose DepthBufferMode assignment went through the
            // overridden setter and cleared this flag.
            _autoSetDepthBufferMode = true;

            BatchingEnabled = true;
        }

        #region Protected Overridden Methods
        protected override IGeometry InitializeGeometry()
        {

            // Geometry comes from the shared geometry provider by type rather than being created
            // per renderer.
            return EngineManagers.GeometryProvider.GetObject(typeof(SpriteGeometry)) as IGeometry;
        }
        #endregion


        protected override void DrawGeometry(IMaterialImplementation material, ShaderTechnique technique, RenderContext context)
        {
            // The sprite geometry is read as consecutive six-vertex quads: no flip 0, horizontal
            // 6, vertical 12, both 18, so both flags draw vertices 18 to 23.
            int offset = 0;

            // Front-facing?  Then re-order points...
            if ((Flip & SpriteFlip.Horizontal) != 0)
            {
                offset += 6;
            }

            if ((Flip & SpriteFlip.Vertical) != 0)
            {
                offset += 12;
            }


            // Always six vertices, one quad, starting at the offset chosen by the flip flags.
            Geometry.DrawVertices(context, 6, offset);
        }


        protected override void SetDepthBufferMode(IMaterialImplementation material, RenderStateManager renderState)
        {
            if (_autoSetDepthBufferMode)
            {
                // A blended material gets ReadOnly unless ForceOpaqueSort is set; opaque or
                // forced-opaque materials get ReadWrite.
                renderState.DepthBufferMode = ((material.RequiresBlending == true) && (ForceOpaqueSort == false)) ? DepthBufferUsage.ReadOnly : DepthBufferUsage.ReadWrite;
            }
            else
            {
                base.SetDepthBufferMode(material, renderState);
            }
        }
    }


    public class Sprite3DRenderer : SpriteRenderer
    {
        public Sprite3DRenderer() : base()
        {
            // Same quad drawing, but rendered and sorted as 3D.
            RenderMode = SortMode = DisplayDimensionMode.Mode3D;
            // Batching is turned off for the 3D variant.
            BatchingEnabled = false;
        }
    }

    public class Trail2DRenderer : Trail3DRenderer, IDepthRenderer
    {
        private bool AutoSetDepthBufferMode;

        #region External Properties
        public float Depth { get; set; }
        /// <summary>
        /// An explicit assignment turns off the blending-based choice made in SetDepthBufferMode.
        /// </summary>
        public override DepthBufferUsage DepthBufferMode { get { return _DepthBufferMode; } set { _DepthBufferMode = value; AutoSetDepthBufferMode = false; } }
        #endregion


        #region External Methods
        /// <summary>
        /// Defaults to a capacity of 1000 trail points, the same as Trail3DRenderer.
        /// </summary>
        public Trail2DRenderer() : this(1000)
        {
        }


        public Trail2DRenderer(int maxTrailPoints) : base(maxTrailPoints)
        {
            RenderMode = DisplayDimensionMode.Mode2D;
            SortMode = DisplayDimensionMode.Mode2D;
            // The base constructor assigned ReadOnly through this class's overridden setter, which
            // cleared the flag, so it is turned back on here.
            AutoSetDepthBufferMode = true;
        }
        #endregion


        protected override void SetDepthBufferMode(IMaterialImplementation material, RenderStateManager renderState)
        {
            if (AutoSetDepthBufferMode)
            {
                // Same rule as SpriteRenderer: blended and not forced opaque gives ReadOnly,
                // otherwise ReadWrite.
                renderState.DepthBufferMode = ((material.RequiresBlending == true) && (ForceOpaqueSort == false)) ? DepthBufferUsage.ReadOnly : DepthBufferUsage.ReadWrite;
            }
            else
            {
                base.SetDepthBufferMode(material, renderState);
            }
        }


    }


    public class Trail3DRenderer : Renderer, ITrailRenderer
    {
        /// <summary>
        /// Alternates between 0 and 1 for each point written and is kept across draws, so the UV
        /// row used for the first point depends on how many points came before.
        /// </summary>
        private int CurrentUvSet = 0;

        #region External Properties
        /// <summary>
        /// Trails are never culled, since they span arbitrary positions.
        /// </summary>
        public override bool Cullable { get { return false; } }


        public int MaxTrailPoints
        {
            get;
            private set;
        }


        /// <summary>
        /// Points are read in list order, and each one produces one pair of vertices.
        /// </summary>
        public LinkedList<GameEngine.Scenes.Nodes.TrailPoint> TrailPoints
        {
            get;
            private set;
        }


        public float TrailThickness
        {
            get;
            set;
        }
        #endregion


        public Trail3DRenderer() : this(1000)
        {
        }


        public Trail3DRenderer(int maxTrailPoints) : base()
        {
            MaxTrailPoints = maxTrailPoints;
            RenderMode = SortMode = DisplayDimensionMode.Mode3D;
            // Trails default to ReadOnly depth; CullMode None keeps the ribbon visible from both
            // sides.
            DepthBufferMode = DepthBufferUsage.ReadOnly;
            CullMode = CullMode.None;
            TrailPoints = new LinkedList<GameEngine.Scenes.Nodes.TrailPoint>();
        }


        #region Protected Overridden Methods
        protected override IGeometry InitializeGeometry()
        {
            DynamicTrailBufferGeometry bufferGeometry = EngineManagers.GeometryProvider.GetObject(typeof(DynamicTrailBufferGeometry)) as DynamicTrailBufferGeometry;

            // Capacity is fixed at load time; with the default of 1000 points the buffer holds
            // 1000 × VerticesPerTrailPoint vertices.
            bufferGeometry.ResizeBuffer(MaxTrailPoints * DynamicTrailBufferGeometry.VerticesPerTrailPoint, 0);

            return bufferGeometry;
        }


        protected override bool PreDraw(IMaterialImplementation material, ShaderTechnique technique, RenderContext context)
        {
            // One point cannot form a segment, so the draw stops before any device state is set.
            if (TrailPoints.Count < 2)
            {
                return false;
            }

            if (!base.PreDraw(material, technique, context))
            {
                return false;
            }

            return true;

        }


        protected override void DrawGeometry(IMaterialImplementation material, ShaderTechnique technique, RenderContext context)
        {
            GameEngine.Maths.Vector2[,] trailUVs = DynamicTrailBufferGeometry.Uvs;
            DynamicTrailBufferGeometry dynamicGeometry = Geometry as DynamicTrailBufferGeometry;
            int currentOffset;
            int vertexCount = 0;

            // Lock reserves space for every point's vertices and returns, through currentOffset,
            // where writing starts in the buffer.
            dynamicGeometry.Lock(TrailPoints.Count * DynamicTrailBufferGeometry.VerticesPerTrailPoint, out currentOffset);

            // Kept because currentOffset advances while writing, and the draw call needs the first
            // vertex.
            int startingOffset = currentOffset;

            GameEngine.Maths.Vector3 rightPoint = new GameEngine.Maths.Vector3();
            GameEngine.Maths.Vector3 leftPoint = new GameEngine.Maths.Vector3();

            foreach (GameEngine.Scenes.Nodes.TrailPoint point in TrailPoints)
            {
                // The side vector is Up × Forward, scaled by thickness times (1 - EasedLife); with
                // thickness 2 and EasedLife 0.25 it is 1.5 times the cross product, reaching zero
                // at EasedLife 1.
                GameEngine.Maths.Vector3.Cross(ref point.Up, ref point.Forward, out rightPoint);
                rightPoint = rightPoint * TrailThickness * (1.0f - point.EasedLife);
                // The left edge mirrors the right one around the point.
                GameEngine.Maths.Vector3.Multiply(ref rightPoint, -1.0f, out leftPoint);
                rightPoint += point.Point;
                leftPoint += point.Point;

                // Alpha fades with the same factor, from 1 at EasedLife 0 to 0 at EasedLife 1.
                GameEngine.Maths.Color4 vertexColor = new GameEngine.Maths.Color4(1.0f, 1.0f, 1.0f, (1.0f - point.EasedLife));

                // The right-edge vertex takes UV column 0 of the current row, and the left-edge
                // vertex takes column 1.
                dynamicGeometry.VertexData[currentOffset].Position = new GameEngine.Maths.Vector4(rightPoint, 1.0f);
                dynamicGeometry.VertexData[currentOffset].Color = vertexColor;
                dynamicGeometry.VertexData[currentOffset++].TexCoord = trailUVs[CurrentUvSet, 0];

                dynamicGeometry.VertexData[currentOffset].Position = new GameEngine.Maths.Vector4(leftPoint, 1.0f);
                dynamicGeometry.VertexData[currentOffset].Color = vertexColor;
                dynamicGeometry.VertexData[currentOffset++].TexCoord = trailUVs[CurrentUvSet, 1];

                vertexCount += DynamicTrailBufferGeometry.VerticesPerTrailPoint;

                CurrentUvSet = (CurrentUvSet + 1) % 2;
            }


            // Unlock must come before the draw so the written vertices reach the device.
            dynamicGeometry.Unlock(context.Devices);
            // Drawn directly on the device context from startingOffset rather than through
            // Geometry.Draw, covering only the vertices written this frame.
            context.Devices.Context3D.Draw(vertexCount, startingOffset);
        }
        #endregion
    }
}
