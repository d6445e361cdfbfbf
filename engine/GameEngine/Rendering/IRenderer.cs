using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Particles.Mercury;
using Torrarex.GameEngine.Particles.Mercury.Emitters;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.Win10.Core.Resources;

namespace Torrarex.GameEngine.Rendering
{
    public static class RendererCallback
    {
        public delegate void Load(IRenderer renderer);
    }

    public interface IRenderer : IDisposable
    {
        bool Dirty { get; set; }
        bool Cullable { get; }
        DisplayDimensionMode RenderMode { get; set; }
        DisplayDimensionMode SortMode { get; set; }
        int Layer { get; set; }
        bool ForceOpaqueSort { get; set; }
        DepthBufferUsage DepthBufferMode { get; set; }
        byte StencilBufferReference { get; set; }
        StencilBufferWrite StencilBufferWriteMode { get; set; }
        StencilBufferTest StencilBufferTestMode { get; set; }
        bool ColorWriteEnabled { get; set; }
        CullMode CullMode { get; set; }
        Matrix Transform { get; }
        bool IsLoaded { get; }
        uint MaskId { get; set; }
        uint TargetMaskId { get; set; }

        void GetBoundingBox(out BoundingBox boundingBox);
        void UpdateTransform(ref Matrix sceneTransform);
        void Load(RendererCallback.Load callback);
    }

    public interface IDepthRenderer
    {
        float Depth { get; set; }
    }

    public interface ISpriteRenderer : IDepthRenderer
    {
        bool BatchingEnabled { get; }
        SpriteFlip Flip { get; set; }
    }

    public interface IModelRenderer
    {
        void SetModel(ResourceHandle modelResource);
    }

    public interface ITrailRenderer
    {
        int MaxTrailPoints { get; }
        LinkedList<TrailPoint> TrailPoints { get; }
        float TrailThickness { get; set; }
    }

    public interface IParticleEffectRenderer
    {
        ParticleEffect ParticleEffect { get; }
        int MaxParticles { get; }

        void AddEmitter(AbstractEmitter emitter);
        void SetParticleEffect(ParticleEffect effect);
        void SetParticleEffect(string effectResPath);
    }
}
