using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Shaders;

namespace Torrarex.SharpDXEngine.Rendering.Materials
{
    /// <summary>
    /// A material. 
    /// </summary>
    public class ParticleMaterial : Material
    {
        /// <summary>
        /// Gets a value indicating whether this instance requires blending.
        /// </summary>
        /// <value><c>true</c> if this instance requires blending; otherwise, <c>false</c>.</value>
        public override bool RequiresBlending
        {
            get
            {
                // This is always true, so particles are always treated as blended, whatever their
                // settings.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Material" /> is enabled.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return _Enabled;
            }

            set
            {
                // Unlike the lighted material's setters, this has no equality check. Every
                // assignment raises a change notification, even with the same value.
                _Enabled = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Prepares renderer for the draw.  You probably don't need to call this.
        /// </summary>
        /// <remarks>
        /// This call is normally made for you.  It is marked public in case a user is writing their own model <see cref="Model.Draw(IRenderer)" /> process.
        /// </remarks>
        /// <returns><c>true</c>, if PrepareDraw was set, <c>false</c> otherwise.</returns>
        /// <param name="renderer">Renderer.</param>
        public override bool PrepareDraw(IRenderer renderer, ShaderTechnique technique, RenderContext context)
        {
            // This prepares nothing and always returns true, so callers never skip a draw because
            // of this material.
            return true;
        }
    }
}
