using System;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Rendering
{
    public static class MaterialCallback
    {
        public delegate void Load(IMaterial material);
    }

    public interface IMaterial
    {
        bool RequiresBlending { get; }
        bool IsVisible { get; }
        bool Enabled { get; set; }

        event EventHandler<EventArgs> MaterialChanged;

        void Load(MaterialCallback.Load callback);

        // Re-reads device resources after the device was lost.
        void Reset();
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
        new Color3 DiffuseColor { get; set; }
        BlendMode BlendMode { get; set; }
        float Brightness { get; set; }
        float Alpha { get; set; }
        float CombinedAlpha { get; set; }
    }

    public interface ITexturedMaterialProperties
    {
        TextureSampler Sampler { get; }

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
        string GetTexture();
    }

    public interface ILightedMaterial : ITexturedMaterial
    {
        Color3 EmissiveColor { get; set; }
        Color3 SpecularColor { get; set; }
        float SpecularPower { get; set; }
        bool LightingEnabled { get; set; }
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
        int Id { get; }
        bool UpdateFrame { get; }
        int Width { get; }
        int Height { get; }
        Vector2 Frame { get; }
    }
}
