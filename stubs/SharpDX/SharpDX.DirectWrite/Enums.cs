// Stand-in for SharpDX 4 (not the real library): DirectWrite enums with DirectWrite's numeric values
// (the engine casts its own enums to them and compares them as int).
namespace SharpDX.DirectWrite
{
    public enum FactoryType
    {
        Shared = 0,
    }

    public enum FontWeight
    {
    }

    public enum FontStyle
    {
    }

    public enum FontStretch
    {
    }

    public enum TextAlignment
    {
        Trailing = 1,
        Center = 2,
    }

    public enum ParagraphAlignment
    {
        Far = 1,
        Center = 2,
    }

    public enum WordWrapping
    {
        NoWrap = 1,
    }

    public enum ReadingDirection
    {
        LeftToRight = 0,
        RightToLeft = 1,
    }
}
