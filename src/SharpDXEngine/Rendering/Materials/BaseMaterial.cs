using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Shaders;

namespace Torrarex.SharpDXEngine.Rendering.Materials
{
    /// <summary>
    /// Desribes the base attributes (parameters) of a Material
    /// </summary>
    public class BaseMaterial : Material, IBaseMaterial
    {
        /// <summary>
        /// The blend mode.
        /// </summary>
        protected BlendMode _blendMode;

        /// <summary>
        /// The diffuse color.
        /// </summary>
        protected Color3 _diffuseColor;

        /// <summary>
        /// The brightness.
        /// </summary>
        protected float _brightness;

        /// <summary>
        /// The alpha.
        /// </summary>
        protected float _alpha;

        /// <summary>
        /// The combined alpha.
        /// </summary>
        protected float _combinedAlpha;

        /// <summary>
        /// Gets or sets the blend mode.
        /// </summary>
        /// <value>The blend mode.</value>
        public BlendMode BlendMode 
        {
            get
            {
                return _blendMode;
            }

            set
            {
                // Setters here raise MaterialChanged only when the value really changes; assigning
                // the same value does nothing.
                if (_blendMode == value)
                {
                    return;
                }

                _blendMode = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets the diffuse color.
        /// </summary>
        /// <value>The diffuse color.</value>
        public Color3 DiffuseColor 
        {
            get
            {
                return _diffuseColor;
            }

            set
            {
                if (_diffuseColor == value)
                {
                    return;
                }

                _diffuseColor = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets the brightness.
        /// </summary>
        /// <value>The brightness.</value>
        public float Brightness 
        {
            get
            {
                return _brightness;
            }

            set
            {
                if (_brightness == value)
                {
                    return;
                }

                _brightness = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets the alpha value, 0 to 1.
        /// </summary>
        /// <value>The alpha.</value>
        public float Alpha 
        {
            get
            {
                return _alpha;
            }

            set
            {
                if (_alpha == value)
                {
                    return;
                }

                _alpha = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets the combined alpha.
        /// </summary>
        /// <remarks>
        /// This value represents the total alpha value, including parent joints. 
        /// It would be set via the model that this material is attached to. This allows the model to determine the value (since
        /// it will have knowledge of its own alpha and its root/joints's alpha), and then tells each of its materials via this call.
        /// 
        /// This shouldn't be set by users arbitrarily.
        /// </remarks>
        /// <value>The combined alpha.</value>
        public float CombinedAlpha 
        {
            get
            {
                return _combinedAlpha;
            }

            set
            {
                if (_combinedAlpha == value)
                {
                    return;
                }

                _combinedAlpha = value;
                InvokeMaterialChanged();
            }
        }

        /// <inheritdoc/>
        public override bool IsVisible 
        {
            get
            {
                // Visibility follows Alpha alone, not CombinedAlpha.
                return Alpha > 0;
            }
        }

        /// <inheritdoc/>
        public override bool RequiresBlending 
        {
            get
            {
                // For example, CombinedAlpha 0.5 requires blending, and so does any mode other
                // than None or Opaque even at full alpha.
                return (CombinedAlpha < 1.0f
                        || (BlendMode != BlendMode.None && BlendMode != BlendMode.Opaque));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseMaterial" /> class.
        /// </summary>
        public BaseMaterial()
        {
            // Initial state of all materials
            Alpha = 1f;
            CombinedAlpha = 1f;
            DiffuseColor = new Color3(1f, 1f, 1f);
            BlendMode = BlendMode.None;
            Brightness = 0f;
        }

        /// <inheritdoc/>
        protected override void LoadInternal(MaterialCallback.Load callback)
        {
            if (Effect != null)
            {
                // Only if Effect has actually been selected, otherwise the Load process would select a default one
                Effect.Load(effect =>
                {
                    LoadComplete(callback);
                });
            }
            else
            {
                // Without an effect, loading finishes at once.
                LoadComplete(callback);
            }
        }

        /// <inheritdoc/>
        public override bool PrepareDraw(IRenderer renderer, ShaderTechnique technique, RenderContext context)
        {
            var blendMode = BlendMode;
            // None and Opaque mean "pick for me": CombinedAlpha 0.5 with None gives AlphaBlend,
            // CombinedAlpha 1 with Opaque gives None. Subclasses widen RequiresBlending, which
            // changes this choice.
            if (BlendMode == BlendMode.None || BlendMode == BlendMode.Opaque)
            {
                // "Auto" blend mode
                blendMode = RequiresBlending ? BlendMode.AlphaBlend : BlendMode.None;
            }

            // The blend state is always set, and this level never refuses a draw.
            context.State.BlendMode = blendMode;
            
            return true;
        }
    }
}
