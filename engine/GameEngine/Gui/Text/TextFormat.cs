namespace Torrarex.GameEngine.Gui.Text
{
    // The enums below carry DirectWrite's numeric values: the backend compares and converts them through int.

    public enum ReadingDirection
    {
        LeftToRight = 0
    }

    public enum FontWeight
    {
        Normal = 400
    }

    public enum FontStyle
    {
        Normal = 0
    }

    public enum FontStretch
    {
        Normal = 5
    }

    public enum TextAlignment
    {
        Leading = 0
    }

    public enum ParagraphAlignment
    {
        Near = 0
    }

    public enum WordWrapping
    {
        Wrap = 0
    }

    public class TextFormat
    {
        public string FontFamily { get; set; } = "Segoe UI";
        public float FontSize { get; set; } = 16.0f;
        public float FontScale { get; set; } = 1.0f;

        // Resource id of a loaded .ttf/.otf font; null means a system font.
        public string CustomFontResourcePath { get; set; }

        // No caller changes these: DirectWrite's defaults (the tab stop is four times the font size).
        public FontWeight FontWeight => FontWeight.Normal;
        public FontStyle FontStyle => FontStyle.Normal;
        public FontStretch FontStretch => FontStretch.Normal;
        public TextAlignment TextAlignment => TextAlignment.Leading;
        public WordWrapping WordWrapping => WordWrapping.Wrap;
        public ParagraphAlignment ParagraphAlignment => ParagraphAlignment.Near;
        public ReadingDirection ReadingDirection => ReadingDirection.LeftToRight;
        public string LocaleName => "";
        public float IncrementalTabStop => FontSize * FontScale * 4.0f;
    }
}
