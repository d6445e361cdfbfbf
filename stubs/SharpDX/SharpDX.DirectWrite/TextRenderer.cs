// Stand-in for SharpDX 4 (not the real library): the DirectWrite text renderer callback and glyph runs.
// There are no real glyph shapes: FontFace outlines each non-blank glyph as its advance box, from
// 0.7 x emSize above the baseline down to the baseline.
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;

namespace SharpDX.DirectWrite
{
    /// <summary>Receives the glyph runs of TextLayout.Draw.</summary>
    public interface TextRenderer
    {
        Result DrawGlyphRun(object clientDrawingContext, float baselineOriginX, float baselineOriginY, MeasuringMode measuringMode, GlyphRun glyphRun, GlyphRunDescription glyphRunDescription, ComObject clientDrawingEffect);

        Result DrawUnderline(object clientDrawingContext, float baselineOriginX, float baselineOriginY, ref Underline underline, ComObject clientDrawingEffect);
    }

    /// <summary>An underline below the baseline: Offset is its top edge's distance down from the baseline.</summary>
    public struct Underline
    {
        public float Width;
        public float Thickness;
        public float Offset;
    }

    public abstract class TextRendererBase : DisposeBase, TextRenderer
    {
        public abstract Result DrawGlyphRun(object clientDrawingContext, float baselineOriginX, float baselineOriginY, MeasuringMode measuringMode, GlyphRun glyphRun, GlyphRunDescription glyphRunDescription, ComObject clientDrawingEffect);

        public abstract Result DrawUnderline(object clientDrawingContext, float baselineOriginX, float baselineOriginY, ref Underline underline, ComObject clientDrawingEffect);
    }

    public struct GlyphOffset
    {
        public float AdvanceOffset;
        public float AscenderOffset;
    }

    public class GlyphRun
    {
        public FontFace FontFace;
        public float FontSize;
        public short[] Indices;
        public float[] Advances;
        public GlyphOffset[] Offsets;
        public bool IsSideways;
        public int BidiLevel;
    }

    public class GlyphRunDescription
    {
    }

    public class FontFace : ComObject
    {
        internal FontFace()
        {
        }

        public void GetGlyphRunOutline(float emSize, short[] glyphIndices, float[] glyphAdvances, GlyphOffset[] glyphOffsets, bool isSideways, bool isRightToLeft, SimplifiedGeometrySink geometrySink)
        {
            var direction = isRightToLeft ? -1 : 1;
            var pen = 0f;
            for (var i = 0; i < glyphIndices.Length; i++)
            {
                var x = pen + direction * (glyphOffsets?[i].AdvanceOffset ?? 0);
                var y = 0f - (glyphOffsets?[i].AscenderOffset ?? 0);
                var end = x + direction * glyphAdvances[i];
                pen += direction * glyphAdvances[i];
                if (char.IsWhiteSpace((char)glyphIndices[i]))
                {
                    continue;
                }
                geometrySink.BeginFigure(new RawVector2(x, y - 0.7f * emSize), FigureBegin.Filled);
                geometrySink.AddLines(new[] { new RawVector2(end, y - 0.7f * emSize), new RawVector2(end, y), new RawVector2(x, y) });
                geometrySink.EndFigure(FigureEnd.Closed);
            }
        }
    }
}
