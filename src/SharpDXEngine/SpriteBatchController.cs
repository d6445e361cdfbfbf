/*
 * Groups sprite nodes into SpriteBatch batches and starts a new batch whenever a node's render
 * state differs from the open batch: depth, culling, blend, stencil reference, test and write,
 * color write, sampler address mode and smoothing. Draw resolves the blend mode, builds a tint and
 * a normalized source rectangle, and passes them to the batch. Initialize must run first to create
 * the SpriteBatch, which is registered with ToDispose. Flush must follow the last Draw to end the
 * open batch.
 */
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.Win10.Core.Utils;

namespace Torrarex.SharpDXEngine.Rendering.Core
{
  public class SpriteBatchController : DisposableComponent
  {
    private SpriteBatch SpriteBatch;

    private bool DrawingBatch;

    public int MinBatchSize => 5;

    public int MaxBatchSize => 2048;

    public void Initialize()
    {
      SpriteBatch = ToDispose(new SpriteBatch());
    }

    public void Draw(RenderContext context, SpriteNode node)
    {
      ITexturedMaterialImplementation material = (ITexturedMaterialImplementation)node.Material;

      BlendMode blendMode = material.BlendMode;

      // Default and runtime detection are resolved to transparency or opaque from
      // RequiresBlending, so the batch comparison always uses a concrete mode.
      if (blendMode == BlendMode.Default || blendMode == BlendMode.BlendModeRuntimeDetection)
      {
	blendMode = material.RequiresBlending ? BlendMode.BlendModeTransparency : BlendMode.BlendModeOpaque;
      }

      IRenderer renderer = node.Renderer;

      // A node matching every state of the open batch is appended to it; otherwise the open batch
      // ends and a new one begins.
      if (!DrawingBatch || (renderer.DepthBufferMode != SpriteBatch.DepthMode || renderer.CullMode != SpriteBatch.CullMode || blendMode != SpriteBatch.BlendMode || renderer.StencilBufferReference != SpriteBatch.StencilBufferReference || renderer.StencilBufferTestMode != SpriteBatch.StencilBufferTest || renderer.StencilBufferWriteMode != SpriteBatch.StencilBufferWrite || renderer.ColorWriteEnabled != SpriteBatch.ColorWriteEnabled || material.Sampler.AddressMode != SpriteBatch.TexAddressMode || !(material.Sampler.Smoothing == SpriteBatch.TexSmoothingMode)))
      {
	StartBatch(context, node, blendMode);
      }
      Color3 color = (material as IBaseMaterialProperties).DiffuseColor;
      Color4 tint = new Color4(color.Red, color.Green, color.Blue, material.CombinedAlpha);
      float depth = (renderer as IDepthRenderer).Depth;
      Matrix world = renderer.Transform;
      // When the package asks for a frame update and the material's view differs from the
      // package's view, the frame resets to the full base frame at the origin.
      if (material.TexturePkg != null && material.TexturePkg.UpdateFrame && material.ShaderResourceView != material.TexturePkg.ShaderResourceView)
      {
	material.SetTextureFrame(new Rectangle(0f, 0f, material.TexturePkg.BaseFrame.Width, material.TexturePkg.BaseFrame.Height));
      }
      // A node without a texture package draws nothing, though a batch may already have been
      // started for it.
      if (material != null && material.TexturePkg != null)
      {
        material.GetTextureFrame(out Rectangle frame);
	// Example: a 512 by 256 package with base frame at (0, 0) and frame (128, 64, 64, 32) gives
	// the source rectangle (0.25, 0.25, 0.125, 0.125).
	float inverseWidth = 1f / material.TexturePkg.Width;
	float inverseHeight = 1f / material.TexturePkg.Height;
	Rectangle sourceRectangle = new Rectangle((material.TexturePkg.BaseFrame.X + frame.X) * inverseWidth, (material.TexturePkg.BaseFrame.Y + frame.Y) * inverseHeight, frame.Width * inverseWidth, frame.Height * inverseHeight);
	SpriteBatch.Draw(context, material.TexturePkg, ref world, ref sourceRectangle, ref tint, depth, node.Brightness, node.AlphaThreshold, node.Flip);
      }
    }

    public void Flush(RenderContext context)
    {
      EndBatch(context);
    }

    /// <summary>
    /// Any open batch is ended first. The new batch takes the node's renderer and sampler state,
    /// plus the blend mode Draw has already resolved.
    /// </summary>
    private void StartBatch(RenderContext context, SpriteNode node, BlendMode blendMode)
    {
      if (DrawingBatch)
      {
	EndBatch(context);
      }
      DrawingBatch = true;
      IRenderer renderer = node.Renderer;
      ITexturedMaterialImplementation implementation = (ITexturedMaterialImplementation)node.Material;
      SpriteBatch.Begin(context, renderer.DepthBufferMode, renderer.CullMode, blendMode, renderer.StencilBufferReference, renderer.StencilBufferTestMode, renderer.StencilBufferWriteMode, renderer.ColorWriteEnabled, implementation.Sampler.AddressMode, implementation.Sampler.Smoothing);
    }

    /// <summary>
    /// Does nothing when no batch is open, so an extra Flush has no effect.
    /// </summary>
    private void EndBatch(RenderContext context)
    {
      if (DrawingBatch)
      {
	SpriteBatch.End(context);
	DrawingBatch = false;
      }
    }
  }
}
