using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.SharpDXEngine.Rendering.Shaders.Builtin;
using Torrarex.SharpDXEngine.Rendering.Textures;

namespace Torrarex.SharpDXEngine.Rendering.Materials
{
    /// <summary>
    /// Defines the material that can receive lighting
    /// </summary>
    public class LightedTexturedMaterial : TexturedMaterial, ILightedMaterial
    {
        /// <summary>
        /// The light mask.
        /// </summary>
        protected LightMask _lightMask;

        /// <summary>
        /// The emissive color.
        /// </summary>
        protected Color3 _emissiveColor;

        /// <summary>
        /// The specular power.
        /// </summary>
        protected float _specularPower;

        /// <summary>
        /// The specular color.
        /// </summary>
        protected Color3 _specularColor;

        /// <summary>
        /// The lighting enabled flag.
        /// </summary>
        private bool _LightingEnabled;

        /// <summary>
        /// The lighting type (vertex lighting, pixel shading, or none).
        /// </summary>
        private LightingMethod _LightingType;

        /// <summary>
        /// Gets or sets the lighting mask.
        /// </summary>
        /// <remarks>Set externally by model, which sets it by the LightingMask of the node/mesh.</remarks>
        /// <value>The lighting mask.</value>
        public LightMask LightMask 
        {
            get
            {
                return _lightMask;
            }

            private set
            {
                // An unchanged value returns early, so a no-op assignment does not notify
                // listeners; every setter below uses the same guard.
                if (_lightMask == value)
                {
                    return;
                }

                _lightMask = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets the emissive color.
        /// </summary>
        /// <value>The emissive color.</value>
        public Color3 EmissiveColor 
        {
            get
            {
                return _emissiveColor;
            }

            set
            {
                if (_emissiveColor == value)
                {
                    return;
                }

                _emissiveColor = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets the specular power.
        /// </summary>
        /// <value>The specular power.</value>
        public float SpecularPower 
        {
            get
            {
                return _specularPower;
            }

            set
            {
                if (_specularPower == value)
                {
                    return;
                }

                _specularPower = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets the specular color.
        /// </summary>
        /// <value>The specular color.</value>
        public Color3 SpecularColor 
        {
            get
            {
                return _specularColor;
            }

            set
            {
                if (_specularColor == value)
                {
                    return;
                }

                _specularColor = value;
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether lighting is enabled.
        /// </summary>
        /// <value><c>true</c> if lighting enabled; otherwise, <c>false</c>.</value>
        public bool LightingEnabled 
        {
            get
            {
                return _LightingEnabled;
            }

            set
            {
                if (_LightingEnabled == value)
                {
                    return;
                }

                _LightingEnabled = value;
                // The effect is switched before notifying, so change handlers already see the
                // effect that matches the new flag.
                UpdateEffect();
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Gets or sets the type of the lighting that should be applied.
        /// </summary>
        /// <value>The type of the lighting.</value>
        public LightingMethod LightingType 
        {
            get
            {
                return _LightingType;
            }

            set
            {
                if (_LightingType == value)
                {
                    return;
                }

                _LightingType = value;
                // As with LightingEnabled, the effect is updated before listeners are told about
                // the change.
                UpdateEffect();
                InvokeMaterialChanged();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LightedTexturedMaterial" /> class.
        /// </summary>
        public LightedTexturedMaterial()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LightedTexturedMaterial" /> class.
        /// </summary>
        public LightedTexturedMaterial(string textureResPath)
            : this(textureResPath, new Color3(1f, 1f, 1f), 1f)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LightedTexturedMaterial" /> class.
        /// </summary>
        public LightedTexturedMaterial(string textureResPath, Color3 diffuseColor, float alpha)
            : this(textureResPath, diffuseColor, alpha, BlendMode.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LightedTexturedMaterial" /> class.
        /// </summary>
        public LightedTexturedMaterial(string textureResPath, Color3 diffuseColor, float alpha, BlendMode blendMode)
            : base(textureResPath, diffuseColor, alpha, blendMode)
        {
            // These assignments go through the property setters. Each one that differs from the
            // field's current value raises a material-changed notification during construction.
            EmissiveColor = Color3.Black;
            SpecularColor = Color3.White;
            SpecularPower = 0.0f;
            LightingEnabled = true;
            LightingType = LightingMethod.VertexLighting;

            // The setter is private, so the mask is only replaced here. Calls made on it
            // afterwards, such as EnableAll below, do not go through the setter and raise no
            // change notification.
            LightMask = new LightMask();

            // By default, lights are all turned on: useful for when there are no lights in the scene (there should be which can override)
            LightMask.EnableAll();

            // This call is explicit because the setters only refresh the effect when a value
            // actually changes. The final effect must not depend on whether the defaults already
            // matched the fields.
            UpdateEffect();
        }

        /// <inheritdoc/>
        protected override void UpdateEffect()
        {
            // If we're not in lighting mode, we don't activate the lighting effect
            if (!LightingEnabled || TexturePkg == null)
            {
                // With lighting disabled or no texture package, this falls back to the effect
                // chosen by the base class. The lighting effects are used only when both are
                // present.
                base.UpdateEffect();
                return;
            }

            // If we're lighting, we'll determine the type of lighting and set the corresponding effect (shader) here
            // If this is a pixel shader....
            if (LightingType == LightingMethod.PixelLighting)
            {
                // Pixel and vertex lighting each have their own textured effect. Any other
                // LightingMethod value falls back to the base class effect.
                SetEffect(typeof(PixelLightingTexturedEffect));
            }
            else if (LightingType == LightingMethod.VertexLighting)
            {
                SetEffect(typeof(VertexLightingTexturedEffect));
            }
            else
            {
                // Default
                base.UpdateEffect();
            }
        }
    }
}
