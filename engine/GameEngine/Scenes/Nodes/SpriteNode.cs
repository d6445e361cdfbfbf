/*
 * A SpriteNode builds its renderer and textured material through the implementation factory in its
 * constructor. It then forwards texture, alpha and flip settings to them by casting. Its renderer
 * transform scales the node's world matrix by the texture frame size.
 */
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;

namespace Torrarex.GameEngine.Scenes.Nodes
{
    /// <summary>
    /// A textured quad: a sprite renderer (batched 2D, or Sprite3D) and a textured material, both from the
    /// factory. The quad is as large as the texture frame in world units.
    /// </summary>
    public class SpriteNode : SceneNode
    {
        public SpriteNode(string textureResPath) : this(textureResPath, RendererImplementationType.Sprite)
        {
        }

        public SpriteNode(string textureResPath, RendererImplementationType rendererType)
        {
            // In the constructor Scene is still null, so these setters only store the renderer and
            // material; both load when the node is attached.
            Renderer = EngineManagers.ImplementationFactory.NewRenderer(rendererType, this);
            Material = EngineManagers.ImplementationFactory.NewMaterial(MaterialImplementationType.Textured);
            TexturedMaterial.SetTexture(textureResPath);
        }

        /// <summary>
        /// The cast throws InvalidCastException if Material is later replaced by a non-textured
        /// material, and every property below goes through it.
        /// </summary>
        public ITexturedMaterial TexturedMaterial => (ITexturedMaterial)Material;

        public bool TextureAlphaEnabled
        {
            get => TexturedMaterial.TextureAlphaEnabled;
            set => TexturedMaterial.TextureAlphaEnabled = value;
        }

        public float Brightness
        {
            get => TexturedMaterial.Brightness;
            set => TexturedMaterial.Brightness = value;
        }

        public float AlphaThreshold
        {
            get => TexturedMaterial.AlphaThreshold;
            set => TexturedMaterial.AlphaThreshold = value;
        }

        public SpriteFlip Flip
        {
            // Likewise throws if Renderer is replaced by one that is not an ISpriteRenderer.
            get => ((ISpriteRenderer)Renderer).Flip;
            set => ((ISpriteRenderer)Renderer).Flip = value;
        }

        protected override Matrix GetRendererTransform()
        {
            TexturedMaterial.GetTextureFrame(out Rectangle frame);
            // The frame scaling is applied first, in local space, before the node's own scale,
            // rotation and position; a 64x32 frame under a node Scale of (2,2,1) scales by 128x64
            // in total.
            return Matrix.Scaling(new Vector3(frame.Width, frame.Height, 1f)) * SceneTransform;
        }
    }
}
