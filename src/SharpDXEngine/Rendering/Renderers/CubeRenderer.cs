/*
 * Supplies two renderers that fetch their geometry from the engine's geometry provider when the
 * base class calls InitializeGeometry. CubeRenderer always asks for CubeGeometry and renders and
 * sorts in 3D. CustomRenderer keeps a caller-given geometry type and display modes, looks that
 * type up, then clears the stored type.
 */
namespace Torrarex.SharpDXEngine.Rendering.Renderers
{
    using Torrarex.GameEngine.Core;
    using Torrarex.GameEngine.Rendering;
    using Torrarex.SharpDXEngine.Rendering.Geometry;

    using System;

    internal class CubeRenderer : Renderer
    {
        public CubeRenderer() : base()
        {
            RenderMode = DisplayDimensionMode.Mode3D;
            SortMode = DisplayDimensionMode.Mode3D;
        }

        #region Protected Overridden Methods
        protected override IGeometry InitializeGeometry()
        {
            // The as-cast gives null, not an exception, when the provider's object does not
            // implement IGeometry.
            return EngineManagers.GeometryProvider.GetObject(typeof(CubeGeometry)) as IGeometry;
        }
        #endregion
    }


    public class CustomRenderer : Renderer
    {
        /// <summary>
        /// Set by the constructor and nulled by InitializeGeometry once the lookup returns.
        /// </summary>
        private Type GeometryType;

        
        /// <summary>
        /// Both modes default to 3D, matching CubeRenderer.
        /// </summary>
        public CustomRenderer(Type geometryType) : this(geometryType, GameEngine.Rendering.DisplayDimensionMode.Mode3D, GameEngine.Rendering.DisplayDimensionMode.Mode3D)
        {
        }


        public CustomRenderer(Type geometryType, GameEngine.Rendering.DisplayDimensionMode renderMode, GameEngine.Rendering.DisplayDimensionMode sortMode) : base()
        {
            GeometryType = geometryType;

            RenderMode = renderMode;
            SortMode = sortMode;
        }
        #region Protected Overridden Methods

        // Sets the hardware representation of the geometry for this renderer type.
        protected override IGeometry InitializeGeometry()
        {
            IGeometry geometry = EngineManagers.GeometryProvider.GetObject(GeometryType) as IGeometry;

            // Clear the type so we don't have save any unwanted references on the next load.
            GeometryType = null;

            return geometry;
        }
        #endregion
    }
}
