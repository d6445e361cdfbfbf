/*
 * Draws GUI text requests with DirectWrite and Direct2D, keeping one text format, one layout and
 * two brushes cached between draws. Draw casts the request and calls UpdateRenderer.
 * UpdateRenderer rebuilds the format or layout only when the request's text, format, underline or
 * outline weight differs from what was last built. It then reports size changes back to the
 * request and refreshes the brushes and the outline renderer. Draw then places the layout at the
 * bounding box's top-left corner. It draws it either plainly with the text brush or through the
 * custom outline renderer. Because the cache holds one entry, alternating different requests
 * through one instance rebuilds the layout on each draw.
 */
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Render;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.SharpDXEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Text;
using Torrarex.SharpDXEngine.Rendering.Text.Fonts;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Utils;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using System;

namespace Torrarex.SharpDXEngine.Gui.D2DRenderingSystem
{
	internal class Sdx2DGuiTextRenderer : GuiRenderer
	{
		private RenderDeviceManager _devices = null;
        private Sdx2DCustomGuiTextRenderer _outlineRenderer = null;

        private TextLayout _textLayout = null;
		private TextFormat _textFormat = null;
		private SharpDX.Direct2D1.SolidColorBrush _textBrush = null;
		private SolidColorBrush _outlineBrush = null;
		private Vector2 _drawingPoint;

		/// <summary>
		/// These three values record what the current _textLayout was built from; any mismatch with
		/// the next request forces a rebuild. Since _lastText starts empty and empty text never
		/// reaches the comparison, the first drawable request always builds a layout.
		/// </summary>
		private string _lastText = string.Empty;
		private bool _lastUnderline;
		private float _lastOutlineWeight;

        public Sdx2DGuiTextRenderer(RenderContext context) : base(RendererTypes.Text)
		{
			_devices = context.Devices;
			_drawingPoint = new Vector2(0, 0);

            // Built once and reused; its brushes, weight and outline flag are reassigned on each
            // draw by UpdateOutlineRenderer.
            _outlineRenderer = new Sdx2DCustomGuiTextRenderer(_devices.Context2D, context.Devices.FactoryDirect2D);
		}

		public override void Draw(IRenderRequest request, float depth)
		{            
            // A request that does not implement ITextRenderRequest throws InvalidCastException
            // here.
            ITextRenderRequest textRenderRequest = (ITextRenderRequest)request;

            // A false result, which comes from null or empty text, skips both positioning and
            // drawing.
            if (UpdateRenderer(textRenderRequest))
			{
                UpdatePosition(request, textRenderRequest);

                if (textRenderRequest.Outline)
                {                    
                    // Glyph runs go to the custom renderer, which paints with the brushes and
                    // weight assigned during UpdateRenderer.
                    _textLayout.Draw(_devices.Context2D, _outlineRenderer, _drawingPoint.X, _drawingPoint.Y);                  
                }
                else
                {
                    _devices.Context2D.DrawTextLayout(_drawingPoint, _textLayout, _textBrush);
                }
			}
		}

        private void UpdatePosition(IRenderRequest request, ITextRenderRequest textRenderRequest)
        {
            _drawingPoint.X = request.BoundingBox.Minimum.X;
            _drawingPoint.Y = request.BoundingBox.Minimum.Y;
        }

        private bool UpdateRenderer(ITextRenderRequest request)
		{
			if (string.IsNullOrEmpty(request.Text))
			{
				return false;
			}

			// The format is checked first because a changed format both forces a layout rebuild
			// and must already be current when the new layout is created from _textFormat.
			bool formatDirty = CheckFormatDirtyState(request);

			if (_lastText != request.Text || formatDirty || _lastUnderline != request.Underline || _lastOutlineWeight != request.OutlineWeight)
			{

				// The previous native layout is released before the replacement is built.
				if (_textLayout != null)
				{
					_textLayout.Dispose();
					_textLayout = null;
				}

				_lastText = request.Text;
				_lastUnderline = request.Underline;
				_lastOutlineWeight = request.OutlineWeight;
				// The layout is first measured against the full display size so its metrics
				// reflect the text itself rather than any earlier size limit.
				_textLayout = new TextLayout(
					_devices.FactoryDirectWrite,
					request.Text, 
                    _textFormat,
					EngineManagers.Display.Width,   // Max width of layout rectangle.
					EngineManagers.Display.Height   // Max height of layout rectangle.
					);

				if (request.Underline)
				{
					// The underline covers the whole string, from 0 to its length.
					_textLayout.SetUnderline(true, new SharpDX.DirectWrite.TextRange(0, request.Text.Length));
				}

                TextMetrics metrics = _textLayout.Metrics;

                // The measured size is widened by the outline weight and truncated to an int, and
                // an empty measurement counts as 1. For example, a width of 37.6 with weight 2
                // gives (int)39.6 = 39. A height of 0 with weight 2 gives 3.
                int width = (int)((metrics.Width <= 0.0f ? 1.0f : metrics.Width) + request.OutlineWeight);
                int height = (int)((metrics.Height <= 0.0f ? 1.0f : metrics.Height) + request.OutlineWeight);

                // A static block size, when requested, replaces the measured size as the layout's
                // limits.
                _textLayout.MaxWidth = request.UseStaticBlockSize ? request.StaticBlockSize.Width : width;
                _textLayout.MaxHeight = request.UseStaticBlockSize ? request.StaticBlockSize.Height : height;
            }

			// This check runs on every draw, not only after a rebuild, and compares against
			// rounded-up limits. With MaxWidth 100.5, the box must be 101 wide to stay quiet. The
			// event carries the unrounded limits, so it fires on each draw until the box matches.
			if (request.BoundingBox.Width != Math.Ceiling(_textLayout.MaxWidth) || 
                request.BoundingBox.Height != Math.Ceiling(_textLayout.MaxHeight))
			{
				request.InvokeTextSizeChanged(new GameEngine.Maths.Vector2(_textLayout.MaxWidth, _textLayout.MaxHeight));
			}

			// Brushes are refreshed before the outline renderer so that it picks up current brush
			// instances.
			UpdateBrushes(request);
            UpdateOutlineRenderer(request);

			return true;
		}

		private bool CheckFormatDirtyState(ITextRenderRequest request)
		{
			bool formatDirty = false;

			// If the text format hasn't been initialized yet or the format memebers 
			// don't match any more, free up the memory and create a new one.
			if (_textFormat == null || !TextFormatsMatch(request.TextFormat, _textFormat))
			{
				if (_textFormat != null)
				{
					_textFormat.Dispose();
					_textFormat = null;
				}

				// Set the dirty flag to tru to recreate the layout in the next section
				formatDirty = true;

				// Create a new DirectWrite format object using the users font options.
				_textFormat = SharpDXConverters.FromTextFormat(_devices.FactoryDirectWrite, request.TextFormat);
			}

			return formatDirty;
		}

		/// <summary>
		/// The requested size is FontScale times FontSize and must equal the DirectWrite size
		/// within float.Epsilon, which is effectively exact. Enum fields are compared by integer
		/// value, so this relies on the engine and DirectWrite enums sharing numbering.
		/// </summary>
		private bool TextFormatsMatch(GameEngine.Gui.Text.TextFormat a, TextFormat b)
		{
			return a.FontFamily == b.FontFamilyName &&
				Math.Abs((a.FontScale * a.FontSize) - b.FontSize) < float.Epsilon &&
				(int)a.FontStretch == (int)b.FontStretch &&
				(int)a.FontStyle == (int)b.FontStyle &&
				(int)a.FontWeight == (int)b.FontWeight &&
				a.IncrementalTabStop == b.IncrementalTabStop &&
				a.LocaleName == b.LocaleName &&
				(int)a.ParagraphAlignment == (int)b.ParagraphAlignment &&
				(int)a.ReadingDirection == (int)b.ReadingDirection &&
				(int)a.TextAlignment == (int)b.TextAlignment &&
				(int)a.WordWrapping == (int)b.WordWrapping;
		}

        private void UpdateOutlineRenderer(ITextRenderRequest request)
        {
            // References are compared here; because brushes are created once and then only
            // recoloured, these assignments take effect on the first draw only.
            if(_outlineRenderer.ColorBrush != _textBrush)
            {
                _outlineRenderer.ColorBrush = _textBrush;
            }

            if (_outlineRenderer.OutlineBrush != _outlineBrush)
            {
                _outlineRenderer.OutlineBrush = _outlineBrush;
            }

            _outlineRenderer.OutlineWeight = request.OutlineWeight;
            _outlineRenderer.Outline = request.Outline;
        }

        private void UpdateBrushes(ITextRenderRequest request)
		{
			// Each brush is created lazily on the 2D context at first use; later draws change only
			// its colour.
			if (_textBrush == null)
			{
				_textBrush = new SharpDX.Direct2D1.SolidColorBrush(_devices.Context2D, request.Color.FromColor4());
			}
			else
			{
				_textBrush.Color = request.Color.FromColor4();
			}

			if (_outlineBrush == null)
			{
				_outlineBrush = new SharpDX.Direct2D1.SolidColorBrush(_devices.Context2D, request.OutlineColor.FromColor4());
			}
			else
			{
				_outlineBrush.Color = request.OutlineColor.FromColor4();
			}
		}

        /// <summary>
        /// The outline renderer, layout, format and brushes are disposed; the device manager is
        /// only dereferenced, since it came from the render context.
        /// </summary>
        protected override void DisposeManagedResources()
		{
            if(_outlineRenderer != null)
            {
                _outlineRenderer.Dispose();
                _outlineRenderer = null;
            }
			if (_textLayout != null)
			{
				_textLayout.Dispose();
				_textLayout = null;
			}

			if (_textFormat != null)
			{
				_textFormat.Dispose();
				_textFormat = null;
			}

			if (_textBrush != null)
			{
				_textBrush.Dispose();
				_textBrush = null;
			}

			if (_outlineBrush != null)
			{
				_outlineBrush.Dispose();
				_outlineBrush = null;
			}

			_devices = null;
            base.DisposeManagedResources();
		}
	}
}
