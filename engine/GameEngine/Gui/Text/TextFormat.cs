/*
 * Plain, mutable text layout settings: font family, size and scale, an optional custom font
 * resource, weight, style, stretch, alignment, wrapping, direction and locale. The defaults come
 * from the property initializers. A text control sees a format change only when a different
 * instance is assigned.
 */
namespace Torrarex.GameEngine.Gui.Text
{
    // The enums below carry DirectWrite's numeric values: the backend compares and converts them through int.

    public enum ReadingDirection
    {
        LeftToRight = 0,
        RightToLeft = 1
    }

    /// <summary>
    /// Steps of 100 from 100 to 900; Normal is 400 and Bold is 700.
    /// </summary>
    public enum FontWeight
    {
        Thin = 100,
        ExtraLight = 200,
        Light = 300,
        Normal = 400,
        Medium = 500,
        SemiBold = 600,
        Bold = 700,
        ExtraBold = 800,
        Black = 900
    }

    public enum FontStyle
    {
        Normal = 0,
        Oblique = 1,
        Italic = 2
    }

    public enum FontStretch
    {
        Undefined = 0,
        UltraCondensed = 1,
        ExtraCondensed = 2,
        Condensed = 3,
        SemiCondensed = 4,
        Normal = 5,
        SemiExpanded = 6,
        Expanded = 7,
        ExtraExpanded = 8,
        UltraExpanded = 9
    }

    public enum TextAlignment
    {
        Leading = 0,
        Trailing = 1,
        Center = 2,
        Justified = 3
    }

    public enum ParagraphAlignment
    {
        Near = 0,
        Far = 1,
        Center = 2
    }

    public enum WordWrapping
    {
        Wrap = 0,
        NoWrap = 1
    }

    public class TextFormat
    {
        /// <summary>
        /// Null means no tab stop has been set, and the getter works one out from the font size.
        /// </summary>
        private float? _incrementalTabStop;

        public string FontFamily { get; set; } = "Segoe UI";
        public float FontSize { get; set; } = 16.0f;
        /// <summary>
        /// Multiplies FontSize in the tab stop default.
        /// </summary>
        public float FontScale { get; set; } = 1.0f;

        // Resource id of a loaded .ttf/.otf font; null means a system font.
        public string CustomFontResourcePath { get; set; }

        public FontWeight FontWeight { get; set; } = FontWeight.Normal;
        public FontStyle FontStyle { get; set; } = FontStyle.Normal;
        public FontStretch FontStretch { get; set; } = FontStretch.Normal;
        public TextAlignment TextAlignment { get; set; } = TextAlignment.Leading;
        public WordWrapping WordWrapping { get; set; } = WordWrapping.Wrap;
        public ParagraphAlignment ParagraphAlignment { get; set; } = ParagraphAlignment.Near;
        public ReadingDirection ReadingDirection { get; set; } = ReadingDirection.LeftToRight;
        public string LocaleName { get; set; } = "";

        // DirectWrite's default: four times the font size.
        public float IncrementalTabStop
        {
            // Example: 16 times 1 times 4 gives 64; a FontScale of 1.5 gives 96.
            get { return _incrementalTabStop ?? FontSize * FontScale * 4.0f; }
            // Once set, the value stays fixed and later size changes no longer move it. The setter
            // takes a plain float, so the computed default cannot be restored.
            set { _incrementalTabStop = value; }
        }
    }
}
