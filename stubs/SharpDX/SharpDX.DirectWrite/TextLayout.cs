// Stand-in for SharpDX 4 (not the real library): DirectWrite factory, text formats and layouts.
// The layout rule (no real font metrics):
//   - each character advances FontSize / 2; a line is 1.2 x FontSize high; its baseline is FontSize below its top;
//   - lines break at '\n' and, unless WordWrapping is NoWrap, before a character that would end past MaxWidth
//     (a line keeps at least one character);
//   - Metrics.Width is the widest line, Metrics.Height is the line count x line height;
//   - Draw places each line by TextAlignment within MaxWidth and the block by ParagraphAlignment within MaxHeight,
//     and hands each non-empty line to the renderer as one glyph run (glyph index = UTF-16 code of the character).
//     then the line's part of each underlined range as one underline (offset FontSize / 10, thickness FontSize / 15).
using System;
using System.Collections.Generic;
using SharpDX.Direct2D1;

namespace SharpDX.DirectWrite
{
    public class Factory : ComObject
    {
        private readonly List<object> _loaders = new List<object>();

        public Factory(FactoryType factoryType)
        {
        }

        /// <summary>
        /// Registering the same loader twice adds it again in this stub, where DirectWrite fails
        /// with an already-registered error.
        /// </summary>
        public void RegisterFontCollectionLoader(FontCollectionLoader fontCollectionLoader) => _loaders.Add(fontCollectionLoader);

        public void UnregisterFontCollectionLoader(FontCollectionLoader fontCollectionLoader) => _loaders.Remove(fontCollectionLoader);

        public void RegisterFontFileLoader(FontFileLoader fontFileLoader) => _loaders.Add(fontFileLoader);

        public void UnregisterFontFileLoader(FontFileLoader fontFileLoader) => _loaders.Remove(fontFileLoader);

        internal void CheckRegistered(object loader)
        {
            if (!_loaders.Contains(loader))
            {
                throw new ArgumentException($"The loader {loader.GetType().Name} is not registered with this factory");
            }
        }
    }

    public struct TextMetrics
    {
        public float Width;
        public float Height;
    }

    public struct TextRange
    {
        public int StartPosition;
        public int Length;

        public TextRange(int startPosition, int length)
        {
            StartPosition = startPosition;
            Length = length;
        }
    }

    public class TextFormat : ComObject
    {
        public TextFormat(Factory factory, string fontFamilyName, FontWeight fontWeight, FontStyle fontStyle, FontStretch fontStretch, float fontSize)
            : this(factory, fontFamilyName, null, fontWeight, fontStyle, fontStretch, fontSize)
        {
        }

        public TextFormat(Factory factory, string fontFamilyName, FontCollection fontCollection, FontWeight fontWeight, FontStyle fontStyle, FontStretch fontStretch, float fontSize)
        {
            FontFamilyName = fontFamilyName;
            FontCollection = fontCollection;
            FontWeight = fontWeight;
            FontStyle = fontStyle;
            FontStretch = fontStretch;
            FontSize = fontSize;
            IncrementalTabStop = 4 * fontSize;
            LocaleName = string.Empty;
        }

        protected TextFormat(TextFormat format)
        {
            FontFamilyName = format.FontFamilyName;
            FontCollection = format.FontCollection;
            FontWeight = format.FontWeight;
            FontStyle = format.FontStyle;
            FontStretch = format.FontStretch;
            FontSize = format.FontSize;
            IncrementalTabStop = format.IncrementalTabStop;
            LocaleName = format.LocaleName;
            TextAlignment = format.TextAlignment;
            ParagraphAlignment = format.ParagraphAlignment;
            WordWrapping = format.WordWrapping;
            ReadingDirection = format.ReadingDirection;
        }

        public string FontFamilyName { get; }

        /// <summary>The custom collection the format was made with; null for the system collection.</summary>
        public FontCollection FontCollection { get; }

        public FontWeight FontWeight { get; }

        public FontStyle FontStyle { get; }

        public FontStretch FontStretch { get; }

        public float FontSize { get; }

        public float IncrementalTabStop { get; }

        public string LocaleName { get; }

        public TextAlignment TextAlignment { get; set; }

        public ParagraphAlignment ParagraphAlignment { get; set; }

        public WordWrapping WordWrapping { get; set; }

        public ReadingDirection ReadingDirection { get; set; }
    }

    public class TextLayout : TextFormat
    {
        private readonly FontFace _fontFace = new FontFace();

        public TextLayout(Factory factory, string text, TextFormat textFormat, float maxWidth, float maxHeight) : base(textFormat)
        {
            Text = text;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        /// <summary>Stand-in member: the text laid out.</summary>
        public string Text { get; }

        /// <summary>Stand-in member: the ranges set underlined.</summary>
        public List<TextRange> Underlines { get; } = new List<TextRange>();

        public float MaxWidth { get; set; }

        public float MaxHeight { get; set; }

        public TextMetrics Metrics
        {
            get
            {
                var lines = BreakLines();
                var widest = 0;
                foreach (var line in lines)
                {
                    // Trailing whitespace counts toward a line's width here, whereas DirectWrite's
                    // Width leaves it out.
                    widest = Math.Max(widest, line.Text.Length);
                }
                return new TextMetrics { Width = widest * Advance, Height = lines.Count * LineHeight };
            }
        }

        private float Advance => FontSize / 2;

        private float LineHeight => 1.2f * FontSize;

        public void SetUnderline(bool hasUnderline, TextRange textRange)
        {
            // Only an entry with the same start and length is removed, so clearing part of an
            // underlined range leaves it underlined; DirectWrite keeps the setting per character.
            Underlines.RemoveAll(r => r.StartPosition == textRange.StartPosition && r.Length == textRange.Length);
            if (hasUnderline)
            {
                Underlines.Add(textRange);
            }
        }

        public void Draw(object clientDrawingContext, TextRenderer renderer, float originX, float originY)
        {
            var lines = BreakLines();
            var blockHeight = lines.Count * LineHeight;
            var top = originY + Align(MaxHeight - blockHeight, ParagraphAlignment == ParagraphAlignment.Far, ParagraphAlignment == ParagraphAlignment.Center);
            for (var i = 0; i < lines.Count; i++)
            {
                var (start, text) = lines[i];
                if (text.Length == 0)
                {
                    continue;
                }
                var run = new GlyphRun
                {
                    FontFace = _fontFace,
                    FontSize = FontSize,
                    Indices = new short[text.Length],
                    Advances = new float[text.Length],
                    Offsets = new GlyphOffset[text.Length],
                    BidiLevel = ReadingDirection == ReadingDirection.RightToLeft ? 1 : 0,
                };
                for (var c = 0; c < text.Length; c++)
                {
                    run.Indices[c] = (short)text[c];
                    // Tabs get the same advance as any character, whereas DirectWrite moves a tab
                    // to the next multiple of IncrementalTabStop.
                    run.Advances[c] = Advance;
                }
                // Leading alignment stays at the left for right-to-left text too, whereas
                // DirectWrite aligns such text from the right.
                var x = originX + Align(MaxWidth - text.Length * Advance, TextAlignment == TextAlignment.Trailing, TextAlignment == TextAlignment.Center);
                renderer.DrawGlyphRun(clientDrawingContext, x, top + i * LineHeight + FontSize, MeasuringMode.Natural, run, new GlyphRunDescription(), null);
                foreach (var range in Underlines)
                {
                    var from = Math.Max(range.StartPosition, start);
                    var to = Math.Min(range.StartPosition + range.Length, start + text.Length);
                    if (from < to)
                    {
                        var underline = new Underline { Width = (to - from) * Advance, Thickness = FontSize / 15, Offset = FontSize / 10 };
                        renderer.DrawUnderline(clientDrawingContext, x + (from - start) * Advance, top + i * LineHeight + FontSize, ref underline, null);
                    }
                }
            }
        }

        private static float Align(float space, bool far, bool center) => far ? space : center ? space / 2 : 0;

        private List<(int Start, string Text)> BreakLines()
        {
            var lines = new List<(int, string)>();
            var start = 0;
            var width = 0f;
            for (var i = 0; i < Text.Length; i++)
            {
                // Only '\n' ends a line here; DirectWrite also breaks at carriage return and at
                // the Unicode line and paragraph separators.
                if (Text[i] == '\n')
                {
                    lines.Add((start, Text[start..i]));
                    start = i + 1;
                    width = 0;
                    continue;
                }
                // A break can fall between any two characters, whereas DirectWrite wraps only at
                // line-break opportunities such as spaces.
                if (WordWrapping != WordWrapping.NoWrap && i > start && width + Advance > MaxWidth)
                {
                    lines.Add((start, Text[start..i]));
                    start = i;
                    width = 0;
                }
                width += Advance;
            }
            lines.Add((start, Text[start..]));
            return lines;
        }
    }
}
