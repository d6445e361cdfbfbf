/*
 * Draws image render requests as textured sprites, keeping one textured material per request Id. A
 * new material is fully configured and loaded. A cached one only has its texture, alpha and
 * brightness updated when they differ, so blend mode and smoothing stay as first set for that Id.
 * For a geometry mask, an invisible rectangle is drawn that writes ones into the stencil buffer,
 * then the sprite is drawn with a stencil test so only pixels inside the mask show.
 */
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Geometries;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Gui.D3DRenderingSystem
{
  public class Sdx3DImageRenderer : Sdx3DRendererBase
  {
    private readonly SpriteRenderer _spriteRenderer;

    private readonly EntityCache<Material> _texturedMaterials;

    private readonly RectangleRenderer _maskRenderer;

    private readonly TexturedMaterial _maskMaterial;

    public Sdx3DImageRenderer(RenderContext context) : base(RendererTypes.ImageRenderer, context)
    {
      _spriteRenderer = new SpriteRenderer();
      _texturedMaterials = new EntityCache<Material>();
      _maskMaterial = new TexturedMaterial
      {
	UseVertexColors = true
      };
      // Color writes and depth are off and the stencil is written with one, so this renderer only
      // marks the mask area in the stencil buffer.
      _maskRenderer = new RectangleRenderer
      {
	ColorWriteEnabled = false,
	DepthBufferMode = DepthBufferUsage.Disabled,
	StencilBufferTestMode = StencilBufferTest.None,
	StencilBufferWriteMode = StencilBufferWrite.WriteOne
      };
      _spriteRenderer.Load();
      _maskRenderer.Load();
    }

    public override void Draw(IRenderRequest request, float depth)
    {
      IImageRenderRequest renderRequest = (IImageRenderRequest)request;
      // CreateOrGetFromCache returns true only when it has just created the material, so this
      // branch handles a reused one.
      if (!_texturedMaterials.CreateOrGetFromCache(request, out TexturedMaterial material))
      {
	if (renderRequest.Image != material.GetTexture())
	{
	  material.SetTexture(renderRequest.Image);
	}
	if (material.CombinedAlpha != request.Alpha)
	{
	  material.CombinedAlpha = request.Alpha;
	}
	// A disabled request uses DisabledBrightness and an enabled one uses 0. For example, disabling
	// with DisabledBrightness 0.5 moves a material from 0 to 0.5, and re-enabling moves it back to
	// 0.
	if ((material.Brightness != request.DisabledBrightness && request.Disabled) || (material.Brightness != 0f && !request.Disabled))
	{
	  material.Brightness = request.Disabled ? request.DisabledBrightness : 0f;
	}
      }
      else
      {
	material.SetTexture(renderRequest.Image);
	material.TextureAlphaEnabled = true;
	material.BlendMode = request.BlendMode;
        material.Sampler.Smoothing = TextureSamplerSmoothingMode.Linear;
	material.CombinedAlpha = request.Alpha;
	material.Brightness = request.Disabled ? request.DisabledBrightness : 0f;
	material.Load();
      }
      // Materials are still created or updated when the sprite renderer is not loaded; only the
      // drawing is skipped.
      if (_spriteRenderer.IsLoaded)
      {
	// World has to be set before UpdateMaskPosition, which decomposes it.
	World = request.World;

	if (renderRequest.GeometryMask)
	{
          //render mask geometry from request.RectangleMask
          Context.State.RenderTarget.Clear(Context.Devices, false, false, true);

	  UpdateTransform(renderRequest, _maskRenderer, UpdateMaskPosition(renderRequest), depth);
	  DrawRenderer(_maskMaterial, _maskRenderer);

	  UpdateTransform(renderRequest, _spriteRenderer, World, depth);
	  //use stencil masking
	  _spriteRenderer.StencilBufferTestMode = StencilBufferTest.MaskMatchingPixelsTest;
	  // The stencil test is set only for this draw and reset afterwards, so later unmasked sprites
	  // are not clipped.
	  DrawRenderer(material, _spriteRenderer);
	  //reset stencil mode
          _spriteRenderer.StencilBufferTestMode = StencilBufferTest.None;

	}
	else
	{
	  UpdateTransform(renderRequest, _spriteRenderer, World, depth);

	  DrawRenderer(material, _spriteRenderer);
	}
      }
    }

    /// <summary>
    /// Keeps the world rotation, swaps the x and y scale for the mask size and offsets by half the
    /// size difference. Example: world scale (200, 100) with a 100 by 50 mask gives multiplier
    /// (-50, -25). Since 200 &gt; 100, the translation moves by (-50, -25) and the rotation center
    /// becomes (50, 25). A taller world scale instead subtracts the multiplier from the translation
    /// and keeps it as the center.
    /// </summary>
    private Matrix UpdateMaskPosition(IImageRenderRequest request)
    {
      Vector3 scale;
      Vector3 translation;
      Quaternion rotation;

      World.Decompose(out scale, out rotation, out translation);
      Vector3 tmpScale = scale;

      Vector3 multiplier;
      //set width and height in scale property of world matrix
      scale.X = request.RectangleMaskGeometry.Width;
      scale.Y = request.RectangleMaskGeometry.Height;
      
      //calculate difference of width and height to set anchor point of mask according to this size difference.
      multiplier = (scale - tmpScale) * 0.5f;

      //depending on if we have horizontal (x > y) or vertical set (x < y) we need to calculate values to translation vector different.
      if (tmpScale.X > tmpScale.Y)
      {
	translation += multiplier;
	multiplier *= -1;
      }
      else
      {
	translation -= multiplier;
      }
      
      //create transformation matrix and set it as mask according to request mask.
      return Matrix.Transformation(Vector3.Zero, Quaternion.Zero, scale, multiplier, rotation, translation);
    }

    /// <summary>
    /// Both renderers passed here must implement IDepthRenderer, or the cast yields null. The
    /// per-frame 2D constants are uploaded for every draw.
    /// </summary>
    private void UpdateTransform(IImageRenderRequest request, IRenderer renderer, Matrix world, float depth)
    {
      HandleFlipping(request, renderer);
      renderer.UpdateTransform(ref world);
      (renderer as IDepthRenderer).Depth = depth;
      Context.ConstantBufferPerFrame2D.UpdateValue(ref Context.ConstantsPerFrame2D, Context);
    }

    /// <summary>
    /// Draws only when PrepareDraw succeeds and the material has an effect that applies.
    /// </summary>
    private void DrawRenderer(TexturedMaterial material, IRenderer renderer)
    {
      const ShaderTechnique technique = ShaderTechnique.Default;
      if (material.PrepareDraw(renderer, technique, Context) && (material.Effect != null && material.Effect.Apply(renderer, material, technique, Context)))
      {
	((Renderer)renderer).Draw(material, technique, Context);
      }
    }

    /// <summary>
    /// Materials are disposed before the cache is emptied, since clearing alone would only drop the
    /// references.
    /// </summary>
    public override void ClearCache()
    {
      _texturedMaterials.ExecuteElementsDispose();
      _texturedMaterials.Clear();
    }

    /// <summary>
    /// Exactly one flip axis selects clockwise culling; no flip or both flips disable culling.
    /// </summary>
    private void HandleFlipping(IImageRenderRequest request, IRenderer renderer)
    {
      if (request.FlipHorizontal && request.FlipVertical)
      {
	renderer.CullMode = CullMode.None;
	return;
      }

      if ((request.FlipHorizontal && !request.FlipVertical) || (!request.FlipHorizontal && request.FlipVertical))
      {
	renderer.CullMode = CullMode.Clockwise;
	return;
      }
      renderer.CullMode = CullMode.None;
    }

    protected override void DisposeManagedResources()
    {
      _texturedMaterials.Clear();

      base.DisposeManagedResources();
    }
  }
}
