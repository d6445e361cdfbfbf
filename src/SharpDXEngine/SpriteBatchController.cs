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
      ITexturedMaterialImplementation material = (ITexturedMaterialImplementation)(node as SceneNode).Material;

      BlendMode blendMode = material.BlendMode;

      if (blendMode == BlendMode.Default || blendMode == BlendMode.BlendModeRuntimeDetection)
      {
	blendMode = material.RequiresBlending ? BlendMode.BlendModeTransparency : BlendMode.BlendModeOpaque;
      }

      IRenderer renderer = (node as SceneNode).Renderer;

      if (!DrawingBatch || (renderer.DepthBufferMode != SpriteBatch.DepthMode || renderer.CullMode != SpriteBatch.CullMode || blendMode != SpriteBatch.BlendMode || renderer.StencilBufferReference != SpriteBatch.StencilBufferReference || renderer.StencilBufferTestMode != SpriteBatch.StencilBufferTest || renderer.StencilBufferWriteMode != SpriteBatch.StencilBufferWrite || renderer.ColorWriteEnabled != SpriteBatch.ColorWriteEnabled || (material as ITexturedMaterialProperties).Sampler.AddressMode != SpriteBatch.TexAddressMode || !((material as ITexturedMaterialProperties).Sampler.Smoothing == SpriteBatch.TexSmoothingMode)))
      {
	StartBatch(context, node, blendMode);
      }
      Color3 color = (material as IBaseMaterialProperties).DiffuseColor;
      Color4 color2 = new Color4(color.Red, color.Green, color.Blue, (material as IBaseMaterial).CombinedAlpha);
      float depth = (renderer as IDepthRenderer).Depth;
      Matrix world = renderer.Transform;
      if (material.TexturePkg != null && material.TexturePkg.UpdateFrame && material.ShaderResourceView != material.TexturePkg.ShaderResourceView)
      {
	(material as ITexturedMaterialProperties).SetTextureFrame(new Rectangle(0f, 0f, material.TexturePkg.BaseFrame.Width, material.TexturePkg.BaseFrame.Height));
      }
      if (material != null && material.TexturePkg != null)
      {
        (material as ITexturedMaterialProperties).GetTextureFrame(out Rectangle frame);
	float num = 1f / (float)material.TexturePkg.Width;
	float num2 = 1f / (float)material.TexturePkg.Height;
	Rectangle sourceRectangle = new Rectangle(((float)material.TexturePkg.BaseFrame.X + frame.X) * num, ((float)material.TexturePkg.BaseFrame.Y + frame.Y) * num2, frame.Width * num, frame.Height * num2);
	SpriteBatch.Draw(context, material.TexturePkg, ref world, ref sourceRectangle, ref color2, depth, node.Brightness, node.AlphaThreshold, node.Flip);
      }
    }

    public void Flush(RenderContext context)
    {
      EndBatch(context);
    }

    private void StartBatch(RenderContext context, SpriteNode node, BlendMode blendMode)
    {
      if (DrawingBatch)
      {
	EndBatch(context);
      }
      DrawingBatch = true;
      IRenderer renderer = (node as SceneNode).Renderer;
      ITexturedMaterialImplementation implementation = (ITexturedMaterialImplementation)(node as SceneNode).Material;
      SpriteBatch.Begin(context, renderer.DepthBufferMode, renderer.CullMode, blendMode, renderer.StencilBufferReference, renderer.StencilBufferTestMode, renderer.StencilBufferWriteMode, renderer.ColorWriteEnabled, implementation.Sampler.AddressMode, implementation.Sampler.Smoothing);
    }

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
