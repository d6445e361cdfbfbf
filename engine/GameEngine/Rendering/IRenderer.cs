/*
 * Declares the renderer contract a SceneNode drives: the node loads it through a callback once
 * attached to a scene and pushes matrices through UpdateTransform. The scene visitor matches
 * RenderMode against each camera's Mode and Layer against its ignored layers.
 */
using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Particles.Mercury;
using Torrarex.GameEngine.Scenes.Nodes;

namespace Torrarex.GameEngine.Rendering
{
    public static class RendererCallback
    {
        public delegate void Load(IRenderer renderer);
    }

    public interface IRenderer : IDisposable
    {
        DisplayDimensionMode RenderMode { get; }
        int Layer { get; set; }
        DepthBufferUsage DepthBufferMode { get; }
        byte StencilBufferReference { get; }
        StencilBufferWrite StencilBufferWriteMode { get; }
        StencilBufferTest StencilBufferTestMode { get; }
        bool ColorWriteEnabled { get; }
        CullMode CullMode { get; set; }
        Matrix Transform { get; }
        uint MaskId { get; }

        /// <summary>
        /// SceneNode passes GetRendererTransform here: SceneTransform, identity for particle and
        /// trail nodes, or SceneTransform pre-scaled by the texture frame for sprites.
        /// </summary>
        void UpdateTransform(ref Matrix sceneTransform);
        void Load(RendererCallback.Load callback);
    }

    public interface IDepthRenderer
    {
        float Depth { get; set; }
    }

    public interface ISpriteRenderer : IDepthRenderer
    {
        SpriteFlip Flip { get; set; }
    }

    public interface IModelRenderer
    {
    }

    public interface ITrailRenderer
    {
        int MaxTrailPoints { get; }
        LinkedList<TrailPoint> TrailPoints { get; }
    }

    public interface IParticleEffectRenderer
    {
        ParticleEffect ParticleEffect { get; }
    }
}
