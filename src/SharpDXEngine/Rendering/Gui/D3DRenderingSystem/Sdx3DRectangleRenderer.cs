/*
 * Draws rectangle render requests through one shared RectangleRenderer, keeping a material per
 * request in a cache. Draw drops fully transparent requests, then DrawInternal creates or reuses
 * the material and syncs its alpha and brightness. It then pushes the transform, vertex colours
 * and depth into the renderer, refreshes the per-frame 2D constant buffer, and draws only if the
 * material and its effect both accept the draw. ClearCache disposes and empties the cached
 * materials, while disposal disposes the cache itself.
 */
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Geometries;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Gui.D3DRenderingSystem
{
  public class Sdx3DRectangleRenderer : Sdx3DRendererBase
  {
    private readonly RectangleRenderer _renderer;

    private readonly EntityCache<Material> _materials;

    public Sdx3DRectangleRenderer(RenderContext context) : base(RendererTypes.RectangleRenderer, context)
    {
      _renderer = new RectangleRenderer();
      _materials = new EntityCache<Material>();

      _renderer.Load();
    }

    public override void Draw(IRenderRequest request, float depth)
    {
      IRectangleRenderRequest rectangleRequest = (IRectangleRenderRequest)request;

      // A request is skipped only when the solid colour and both gradient ends all have zero
      // alpha; a request with any non-zero alpha among the three is still drawn.
      if ((rectangleRequest.Color.Alpha == 0f) && (rectangleRequest.GradientFrom.Alpha == 0f) && (rectangleRequest.GradientTo.Alpha == 0f))
      {
	return;
      }

      DrawInternal(rectangleRequest, depth);
    }

    public override void ClearCache()
    {
      _materials.ExecuteElementsDispose();
      _materials.Clear();
    }

    private void DrawInternal(IRectangleRenderRequest rectangleRequest, float depth)
    {
      // The else branch does the one-time setup and Load, so a false result is treated as an
      // already prepared material whose combined alpha only needs resyncing.
      if (!_materials.CreateOrGetFromCache(rectangleRequest, out TexturedMaterial material))
      {
	if (material.CombinedAlpha != rectangleRequest.Alpha)
	{
	  material.CombinedAlpha = rectangleRequest.Alpha;
	}
      }
      else
      {
	material.UseVertexColors = true;
	material.TextureAlphaEnabled = true;
	material.BlendMode = rectangleRequest.BlendMode;
	material.CombinedAlpha = rectangleRequest.Alpha;
	material.Load();
      }

      // The target brightness is DisabledBrightness while disabled and 0 otherwise, and it is
      // assigned only when the current value differs.
      if ((material.Brightness != rectangleRequest.DisabledBrightness && rectangleRequest.Disabled) || (material.Brightness != 0f && !rectangleRequest.Disabled))
      {
	material.Brightness = rectangleRequest.Disabled ? rectangleRequest.DisabledBrightness : 0f;
      }

      World = rectangleRequest.World;

      if (!_renderer.IsLoaded)
      {
	return;
      }

      _renderer.UpdateTransform(ref World);

      _renderer.UpdateVertexesColor(rectangleRequest, Context.Devices);
      _renderer.Depth = depth;

      Context.ConstantBufferPerFrame2D.UpdateValue(ref Context.ConstantsPerFrame2D, Context);

      const ShaderTechnique technique = ShaderTechnique.Default;
      if (!material.PrepareDraw(_renderer, technique, Context))
      {
	return;
      }

      // Drawing needs a non-null effect whose Apply succeeds; otherwise nothing is drawn, even
      // though the buffers above were already updated.
      if (material.Effect != null && material.Effect.Apply(_renderer, material, technique, Context))
      {
	_renderer.Draw(material, technique, Context);
      }
    }

    protected override void DisposeManagedResources()
    {
      _materials.Dispose();

      base.DisposeManagedResources();
    }
  }
}
