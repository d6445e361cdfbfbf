/*
 * Declares the material contracts a scene node loads and draws with. They are layered from a
 * loadable base, through colour and alpha, then texture frames, then lighting. The file also holds
 * the sampler and texture-loading option types. Loading reports completion through a callback that
 * receives the material instance. SceneNode compares that instance by reference with its current
 * material before marking the material loaded.
 */
using System;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Rendering
{
    public static class MaterialCallback
    {
        /// <summary>
        /// Receives the material that finished loading; SceneNode ignores the call unless that
        /// instance is still the node's current material.
        /// </summary>
        public delegate void Load(IMaterial material);
    }

    public interface IMaterial
    {
        bool RequiresBlending { get; }

        void Load(MaterialCallback.Load callback);
    }

    public interface IEffect
    {
        bool IsLoaded { get; }
        bool IsLoading { get; }

        void Load(Action<IEffect> callback);
    }

    public interface IBaseMaterialProperties
    {
        Color3 DiffuseColor { get; }
    }

    public interface IBaseMaterial : IMaterial, IBaseMaterialProperties
    {
        /// <summary>
        /// Re-declared with a setter, hiding the read-only DiffuseColor of IBaseMaterialProperties;
        /// code holding only the properties interface sees just the getter.
        /// </summary>
        new Color3 DiffuseColor { get; set; }
        BlendMode BlendMode { get; }
        float Brightness { get; set; }
        float Alpha { get; set; }
        /// <summary>
        /// SceneNode.UpdateTransforms copies Alpha into CombinedAlpha on every transform update, so
        /// a value written here directly is overwritten.
        /// </summary>
        float CombinedAlpha { get; set; }
    }

    public interface ITexturedMaterialProperties
    {
        TextureSampler Sampler { get; }

        /// <summary>
        /// SpriteNode reads the frame back through GetTextureFrame and scales its renderer
        /// transform by the frame's Width and Height.
        /// </summary>
        void SetTextureFrame(Rectangle frame);
        void GetTextureFrame(out Rectangle frame);
    }

    public interface ITexturedMaterial : IBaseMaterial, ITexturedMaterialProperties
    {
        float AlphaThreshold { get; set; }
        bool TextureAlphaEnabled { get; set; }
        int TextureWidth { get; }
        int TextureHeight { get; }

        void SetTexture(string textureResPath);
    }

    public interface ILightedMaterial : ITexturedMaterial
    {
        Color3 EmissiveColor { get; }
        Color3 SpecularColor { get; }
        float SpecularPower { get; }
        bool LightingEnabled { get; }
        LightMask LightMask { get; }
        LightingMethod LightingType { get; set; }
    }

    public class TextureSampler
    {
        public TextureSamplerAddressMode AddressMode { get; set; }
        public TextureSamplerSmoothingMode Smoothing { get; set; }
    }

    public class TextureLoadingOptions
    {
        public bool GenerateCollionMap { get; set; }
        public byte[] CollisionMapData { get; set; }
    }

    public interface ITexture2DResourcePackage
    {
    }
}
