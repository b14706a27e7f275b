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
    }

    public enum FontStyles
    {
        Regular,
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
    }

    public abstract class DrawingContext : IDisposable
    {
        public abstract void Dispose();
    }
}
