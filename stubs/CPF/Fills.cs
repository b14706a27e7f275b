// Stand-in for CPF (served by no registry): fills set on Background, Foreground and borders,
// from a colour or a colour string. Nothing is painted.
using System;
using CPF.Drawing;

namespace CPF
{
    public class ViewFill : CpfObject
    {
        private readonly Color? color;

        protected ViewFill() { }

        /// <summary>A solid fill of the colour.</summary>
        public ViewFill(Color color)
        {
            this.color = color;
        }

        /// <summary>A solid fill of the colour string; a string that is no colour fills nothing.</summary>
        public ViewFill(string s)
        {
            Color c;
            if (s != null && Color.TryParse(s, out c)) color = c;
        }

        public virtual Brush CreateBrush(in Rect rect, in float renderScaling)
        {
            return color.HasValue ? new SolidColorBrush(color.Value) : null;
        }

        public static implicit operator ViewFill(Color color) { return new SolidColorFill(color); }
        public static implicit operator ViewFill(SolidColorBrush brush) { return brush == null ? null : new SolidColorFill(brush.Color); }

        /// <summary>A colour string; anything else (such as an image path) is an image fill.</summary>
        public static implicit operator ViewFill(string s)
        {
            if (s == null) return null;
            Color c;
            if (Color.TryParse(s, out c)) return new SolidColorFill(c);
            return new TextureFill(s);
        }
    }

    public class SolidColorFill : ViewFill
    {
        public SolidColorFill() { }

        public SolidColorFill(Color color)
        {
            Color = color;
        }

        public Color Color { get { return GetValue<Color>(); } set { SetValue(value); } }

        public override Brush CreateBrush(in Rect rect, in float renderScaling)
        {
            return new SolidColorBrush(Color);
        }
    }

    /// <summary>A fill from an image path or other text that is not a colour.</summary>
    public class TextureFill : ViewFill
    {
        public TextureFill(string source)
        {
            Source = source;
        }

        public string Source { get; private set; }
    }
}

namespace CPF.Drawing
{
    /// <summary>Brushes by name.</summary>
    public static class KnownBrushes
    {
        public static SolidColorBrush Gray { get { return new SolidColorBrush(Color.Gray); } }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.Black; } }
    }

    public static class Brushes
    {
        public static SolidColorBrush LightGray { get { return new SolidColorBrush(Color.LightGray); } }
    }

    /// <summary>A border line: its width, from a number or a string.</summary>
    public struct Stroke
    {
        public Stroke(float width)
        {
            Width = width;
        }

        public float Width { get; set; }
        public DashStyles DashStyle { get; set; }
        public LineJoins LineJoin { get; set; }
        public LineCaps LineCap { get; set; }
        public float MiterLimit { get; set; }

        public static implicit operator Stroke(string s)
        {
            float[] v = Numbers.Parse(s);
            return new Stroke(v.Length > 0 ? v[0] : 1);
        }
    }
}
