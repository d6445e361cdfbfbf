/*
 * Converts engine values into their SharpDX counterparts. A color is rebuilt channel by channel. A
 * GUI text format becomes a DirectWrite TextFormat, whose font collection is read through the
 * engine resource manager when a custom font path is set. Its alignment, wrapping and reading
 * direction are copied afterwards.
 */
using Torrarex.GameEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Text.Fonts;
using Torrarex.Win10.Core.Resources;
using SharpDX;
using SharpDX.DirectWrite;

namespace Torrarex.SharpDXEngine.Core
{
    /// <summary>
    /// Temporary class to convert Torrarex classes into SharpDX classes.
    /// </summary>
    public static class SharpDXConverters
    {
        /// <summary>
        /// Channels are passed in red, green, blue, alpha order.
        /// </summary>
        public static Color4 FromColor4(this GameEngine.Maths.Color4 color)
        {
            return new Color4(color.Red, color.Green, color.Blue, color.Alpha);
        }

        public static TextFormat FromTextFormat(Factory factory, GameEngine.Gui.Text.TextFormat format)
        {
            TextFormat nativeFormat = null;

            // Effective size is base size times scale, clamped to at least 1; e.g. 10 × 0.05 = 0.5
            // becomes 1.
            float actualFontSize = (format.FontSize * format.FontScale);
            actualFontSize = actualFontSize < 1 ? 1 : actualFontSize;

            // With a custom path, the family name is looked up in the collection loaded from that
            // resource; otherwise DirectWrite's system fonts are used.
            if (format.CustomFontResourcePath != null)
            {                
                ResourceHandle collectionHandle = EngineManagers.Resources.GetResource(format.CustomFontResourcePath);
                var fontCollection = collectionHandle.Read<FontResourcePackage>().FontCollection;

                nativeFormat = new TextFormat(
                    factory,
                    format.FontFamily,
                    fontCollection,
                    (FontWeight)format.FontWeight,
                    (FontStyle)format.FontStyle,
                    (FontStretch)format.FontStretch,
                    actualFontSize);
            }
            else
            {
                nativeFormat = new TextFormat(
                                factory,
                                format.FontFamily,
                                (FontWeight)format.FontWeight,
                                (FontStyle)format.FontStyle,
                                (FontStretch)format.FontStretch,
                                actualFontSize);
            }

            // These enums are cast by number, so engine values must match DirectWrite's numeric
            // values.
            nativeFormat.TextAlignment = (TextAlignment)format.TextAlignment;
            nativeFormat.WordWrapping = (WordWrapping)format.WordWrapping;
            nativeFormat.ParagraphAlignment = (ParagraphAlignment)format.ParagraphAlignment;
            // Any value other than LeftToRight maps to RightToLeft.
            nativeFormat.ReadingDirection = format.ReadingDirection == GameEngine.Gui.Text.ReadingDirection.LeftToRight
                    ? global::SharpDX.DirectWrite.ReadingDirection.LeftToRight
                    : global::SharpDX.DirectWrite.ReadingDirection.RightToLeft;

            return nativeFormat;
        }
    }
}
