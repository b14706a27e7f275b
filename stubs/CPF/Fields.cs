// Stand-in for CPF (served by no registry): lengths, sizes, margins and points, taken from the
// numbers and strings the client's code writes ("100%", "Auto", "1,1,1,1").
using System;
using System.Globalization;
using CPF.Drawing;

namespace CPF
{
    public enum Unit
    {
        Default,
        Percent,
        Auto,
    }

    public struct FloatField
    {
        public FloatField(float value, Unit unit = Unit.Default)
        {
            Value = value;
            Unit = unit;
        }

        public float Value { get; set; }
        public Unit Unit { get; set; }
        public bool IsAuto { get { return Unit == Unit.Auto; } }

        /// <summary>A number, "N%" or "Auto"; a string that is neither (a missing style value) counts as Auto.</summary>
        public static FloatField Parse(string s)
        {
            if (s == null) return new FloatField(0, Unit.Auto);
            s = s.Trim();
            float f;
            if (s.EndsWith("%") && float.TryParse(s.Substring(0, s.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return new FloatField(f, Unit.Percent);
            if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return new FloatField(f);
            return new FloatField(0, Unit.Auto);
        }

        public static implicit operator FloatField(float value) { return new FloatField(value); }
        public static implicit operator FloatField(int value) { return new FloatField(value); }
        public static implicit operator FloatField(string value) { return Parse(value); }

        /// <summary>Adds to the number; the unit stays the left one's.</summary>
        public static FloatField operator +(FloatField a, FloatField b) { return new FloatField(a.Value + b.Value, a.Unit); }
        public static FloatField operator -(FloatField a, FloatField b) { return new FloatField(a.Value - b.Value, a.Unit); }

        public override string ToString()
        {
            if (Unit == Unit.Auto) return "Auto";
            return Value.ToString(CultureInfo.InvariantCulture) + (Unit == Unit.Percent ? "%" : "");
        }
    }

    public struct SizeField
    {
        public SizeField(FloatField width, FloatField height)
        {
            Width = width;
            Height = height;
        }

        public FloatField Width { get; set; }
        public FloatField Height { get; set; }

        public static SizeField Fill { get { return new SizeField("100%", "100%"); } }
    }

    public struct PointField
    {
        public PointField(FloatField x, FloatField y)
        {
            X = x;
            Y = y;
        }

        public FloatField X { get; set; }
        public FloatField Y { get; set; }
    }

    public struct Thickness
    {
        public Thickness(float uniform) : this(uniform, uniform, uniform, uniform) { }

        public Thickness(in float left, in float top, in float right, in float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
        public float Horizontal { get { return Left + Right; } }
        public float Vertical { get { return Top + Bottom; } }

        /// <summary>"1" or "left,top,right,bottom".</summary>
        public static Thickness Parse(string s)
        {
            float[] v = Numbers.Parse(s);
            if (v.Length == 1) return new Thickness(v[0]);
            if (v.Length == 2) return new Thickness(v[0], v[1], v[0], v[1]);
            if (v.Length == 4) return new Thickness(v[0], v[1], v[2], v[3]);
            return new Thickness();
        }

        public static implicit operator Thickness(string s) { return Parse(s); }
        public static implicit operator Thickness(float f) { return new Thickness(f); }
    }

    public struct ThicknessField
    {
        public ThicknessField(FloatField left, FloatField top, FloatField right, FloatField bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public FloatField Left { get; set; }
        public FloatField Top { get; set; }
        public FloatField Right { get; set; }
        public FloatField Bottom { get; set; }

        public static implicit operator ThicknessField(Thickness t) { return new ThicknessField(t.Left, t.Top, t.Right, t.Bottom); }
        public static implicit operator ThicknessField(string s) { return Thickness.Parse(s); }
        public static implicit operator ThicknessField(float f) { return new Thickness(f); }
    }

    internal static class Numbers
    {
        /// <summary>The comma-separated numbers of a string; none when any part is not a number.</summary>
        public static float[] Parse(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return new float[0];
            string[] parts = s.Split(',');
            float[] v = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return new float[0];
            }
            return v;
        }
    }
}

namespace CPF.Controls
{
    public struct CornerRadius
    {
        public CornerRadius(float uniform) : this(uniform, uniform, uniform, uniform) { }

        public CornerRadius(float topLeft, float topRight, float bottomRight, float bottomLeft)
        {
            TopLeft = topLeft;
            TopRight = topRight;
            BottomRight = bottomRight;
            BottomLeft = bottomLeft;
        }

        public float TopLeft { get; set; }
        public float TopRight { get; set; }
        public float BottomRight { get; set; }
        public float BottomLeft { get; set; }

        public static implicit operator CornerRadius(string s)
        {
            float[] v = Numbers.Parse(s);
            if (v.Length == 1) return new CornerRadius(v[0]);
            if (v.Length == 4) return new CornerRadius(v[0], v[1], v[2], v[3]);
            return new CornerRadius();
        }

        public static implicit operator CornerRadius(float f) { return new CornerRadius(f); }
    }
}
