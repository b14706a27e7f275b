// Stand-in for CPF's grid (CPF is a UI framework served by no registry): rows, columns and the
// cell each child is attached to; nothing is measured.
using System;
using System.Globalization;

namespace CPF.Controls
{
    /// <summary>
    /// GridLength reads "auto" in any case as Auto, "*" as one star and "N*" as N stars. It reads a
    /// number as pixels and any other string as Auto. Definitions default to one star, and
    /// children's attached row and column default to 0 and their spans to 1.
    /// </summary>
    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star,
    }

    public struct GridLength
    {
        public GridLength(float value, GridUnitType unit = GridUnitType.Pixel)
        {
            Value = value;
            GridUnitType = unit;
        }

        public float Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }

        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public static GridLength Star { get { return new GridLength(1, GridUnitType.Star); } }

        public static implicit operator GridLength(float value) { return new GridLength(value); }

        /// <summary>"Auto", "N*" or a number.</summary>
        public static implicit operator GridLength(string s)
        {
            s = (s ?? "").Trim();
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            float v;
            if (s.EndsWith("*")) return new GridLength(s.Length == 1 ? 1 : float.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? new GridLength(v) : Auto;
        }
    }

    public abstract class DefinitionBase : CpfObject
    {
    }

    public class ColumnDefinition : DefinitionBase
    {
        [PropertyMetadata(typeof(GridLength), "*")]
        public GridLength Width { get { return GetValue<GridLength>(); } set { SetValue(value); } }
    }

    public class RowDefinition : DefinitionBase
    {
        [PropertyMetadata(typeof(GridLength), "*")]
        public GridLength Height { get { return GetValue<GridLength>(); } set { SetValue(value); } }
    }

    public class Grid : Panel
    {
        public static Attached<int> RowIndex { get; } = AttachedStore.Register("Grid.RowIndex", 0);
        public static Attached<int> ColumnIndex { get; } = AttachedStore.Register("Grid.ColumnIndex", 0);
        public static Attached<int> RowSpan { get; } = AttachedStore.Register("Grid.RowSpan", 1);
        public static Attached<int> ColumnSpan { get; } = AttachedStore.Register("Grid.ColumnSpan", 1);

        public Collection<ColumnDefinition> ColumnDefinitions { get; } = new Collection<ColumnDefinition>();
        public Collection<RowDefinition> RowDefinitions { get; } = new Collection<RowDefinition>();
    }
}
