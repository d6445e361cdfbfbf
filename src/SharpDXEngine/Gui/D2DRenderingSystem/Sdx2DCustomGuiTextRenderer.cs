/*
 * Renders DirectWrite text by turning each glyph run's outline, and each underline's rectangle,
 * into a Direct2D geometry on the given device context, so text can be stroked as well as filled.
 * A text layout calls DrawGlyphRun and DrawUnderline while it draws. Both methods read the same
 * ColorBrush, OutlineBrush, OutlineWeight and Outline properties, so these must be set before the
 * layout is drawn.
 */
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;

namespace Torrarex.SharpDXEngine.Gui.D2DRenderingSystem
{
    /// <summary>
    /// DirectWrite text renderer that turns each glyph run and underline into a geometry, strokes it with OutlineBrush
    /// (OutlineWeight wide) when Outline is set, and fills it with ColorBrush. The brushes belong to the caller.
    /// </summary>
    internal class Sdx2DCustomGuiTextRenderer : TextRendererBase
    {
        /// <summary>
        /// Receives every stroke and fill call.
        /// </summary>
        private readonly DeviceContext _context;
        /// <summary>
        /// Creates the path, transformed and rectangle geometries.
        /// </summary>
        private readonly Factory1 _factory;

        public SolidColorBrush ColorBrush { get; set; }
        public SolidColorBrush OutlineBrush { get; set; }
        public float OutlineWeight { get; set; }
        public bool Outline { get; set; }

        public Sdx2DCustomGuiTextRenderer(DeviceContext context, Factory1 factory)
        {
            _context = context;
            _factory = factory;
        }

        public override Result DrawGlyphRun(object clientDrawingContext, float baselineOriginX, float baselineOriginY, MeasuringMode measuringMode, GlyphRun glyphRun, GlyphRunDescription glyphRunDescription, ComObject clientDrawingEffect)
        {
            // A new outline geometry is built for each glyph run and disposed once that run is
            // drawn.
            using (var outline = new PathGeometry(_factory))
            {
                using (var sink = outline.Open())
                {
                    // An odd bidi level means a right-to-left run, and it is passed as the
                    // outline's right-to-left flag.
                    glyphRun.FontFace.GetGlyphRunOutline(glyphRun.FontSize, glyphRun.Indices, glyphRun.Advances, glyphRun.Offsets,
                        glyphRun.IsSideways, glyphRun.BidiLevel % 2 != 0, sink);
                    sink.Close();
                }

                // The outline is relative to the baseline origin.
                using (var glyphs = new TransformedGeometry(_factory, outline, new RawMatrix3x2(1, 0, 0, 1, baselineOriginX, baselineOriginY)))
                {
                    // The stroke is drawn before the fill, so the fill paints over the inner half
                    // of the stroke.
                    if (Outline)
                    {
                        _context.DrawGeometry(glyphs, OutlineBrush, OutlineWeight);
                    }

                    _context.FillGeometry(glyphs, ColorBrush);
                }
            }

            // The client drawing context and drawing effect are ignored.
            return Result.Ok;
        }

        public override Result DrawUnderline(object clientDrawingContext, float baselineOriginX, float baselineOriginY, ref Underline underline, ComObject clientDrawingEffect)
        {
            // The underline offset is measured from the baseline: with baseline 20, offset 2,
            // thickness 1 and width 50 at x 10, the rectangle runs from (10,22) to (60,23).
            var top = baselineOriginY + underline.Offset;
            using (var line = new RectangleGeometry(_factory, new RawRectangleF(baselineOriginX, top, baselineOriginX + underline.Width, top + underline.Thickness)))
            {
                if (Outline)
                {
                    _context.DrawGeometry(line, OutlineBrush, OutlineWeight);
                }

                _context.FillGeometry(line, ColorBrush);
            }

            return Result.Ok;
        }
    }
}
