// Stand-in for CPF's text and drawing types (CPF is a renderer served by no registry): values
// only; a drawing context draws nothing.
using System;

namespace CPF.Drawing
{
    public enum TextTrimming
    {
        None,
        CharacterEllipsis,
        WordEllipsis,
        Character,
        Clip,
    }

    public enum FontStyles
    {
        Regular,
        Normal = Regular,
        Bold,
        Italic,
        Underline,
        Strikeout,
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right,
    }

    public struct TextDecoration
    {
    }

    public struct Font
    {
        public Font(string fontFamily, float fontSize, FontStyles fontStyle = FontStyles.Regular)
        {
            FontFamily = fontFamily;
            FontSize = fontSize;
            FontStyle = fontStyle;
        }

        public string FontFamily { get; private set; }
        public float FontSize { get; private set; }
        public FontStyles FontStyle { get; private set; }
        public float DefaultLineHeight { get { return FontSize * 1.2f; } }
    }

    /// <summary>Draws nothing: there is no surface.</summary>
    public class DrawingContext : IDisposable
    {
        /// <summary>
        /// The bitmap is ignored and the context is not tied to it, so nothing drawn through it
        /// ever changes the bitmap, unlike CPF, where this context draws into that bitmap.
        /// </summary>
        public static DrawingContext FromBitmap(Bitmap bmp) { return new DrawingContext(); }

        public void DrawImage(Image image, in Rect destRect, in Rect srcRect, in float opacity = 1) { }
        public void DrawString(in Point location, Brush fillBrush, string text, in Font font, in TextAlignment textAlignment = TextAlignment.Left, in float maxWidth = float.MaxValue, in TextDecoration decoration = default(TextDecoration), in float maxHeight = float.MaxValue, in TextTrimming textTrimming = TextTrimming.None, in Stroke stroke = default(Stroke), Brush strokeFill = null) { }
        public void FillRectangle(Brush fillBrush, Rect rect) { }
        public void DrawLine(in Stroke stroke, Brush strokeBrush, in Point point1, in Point point2) { }
        public void DrawRectangle(Brush strokeBrush, in Stroke stroke, in Rect rect) { }
        public void FillEllipse(Brush fillBrush, in Point center, in float radiusX, in float radiusY) { }
        public void DrawEllipse(Brush strokeBrush, in Stroke stroke, in Point center, in float radiusX, in float radiusY) { }
        public void Clear(Color color) { }
        public virtual void Dispose() { }
    }

    /// <summary>Measures text: each character is taken as wide as half the font size, CJK characters as the whole of it.</summary>
    public class DrawingFactory
    {
        public static DrawingFactory Default { get; } = new DrawingFactory();

        public Size MeasureString(string str, Font font)
        {
            return MeasureString(str, font, float.MaxValue);
        }

        public Size MeasureString(string str, Font font, float width)
        {
            float w = 0;
            foreach (char c in str ?? "") w += c > 0x2E80 ? font.FontSize : font.FontSize / 2;
            float lineHeight = font.FontSize * 1.2f;
            if (width > 0 && w > width) return new Size(width, lineHeight * (float)Math.Ceiling(w / width));
            return new Size(w, lineHeight);
        }
    }

    public struct Matrix
    {
        public static Matrix Identity { get { return new Matrix { M11 = 1, M22 = 1 }; } }

        public float M11 { get; set; }
        public float M22 { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }

        public void Translate(float offsetX, float offsetY)
        {
            OffsetX += offsetX;
            OffsetY += offsetY;
        }
    }

    public enum WrapMode
    {
        Tile,
        Clamp,
    }

    public class TextureBrush : Brush
    {
        /// <summary>
        /// The wrap mode and matrix are dropped and only the image is kept, unlike CPF, whose
        /// texture brush uses them to tile and transform the image it paints with.
        /// </summary>
        public TextureBrush(Image image, WrapMode wrapMode, Matrix matrix)
        {
            Image = image;
        }

        public Image Image { get; private set; }
    }

    public class ColorConverter : System.ComponentModel.TypeConverter
    {
        public static new object ConvertFromString(string value) { return Color.Parse(value); }
    }

    public enum DashStyles
    {
        Solid,
        Dash,
        Dot,
    }

    public enum LineJoins
    {
        Miter,
        Round,
        Bevel,
    }

    public enum LineCaps
    {
        Flat,
        Round,
        Square,
    }
}
