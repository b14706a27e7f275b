using CPF;
using CPF.Controls;
using CPF.Drawing;

namespace App.Grid.Accent
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    class AccentCellTemplate : DataGridCellTemplate
    {
        /// <summary>
        /// Each cell is capped at its column's width and trims overflow with an ellipsis.
        /// </summary>
        protected override void InitializeComponent()
        {
            var maxWidth = (int)Cell.Column.Width.Value;
            Background = Color.Transparent;
            Width = 1f;
            Height = 37f;
            Children.Add(new Border
            {
                Width = 1f,
                Height = 1f,
                BorderFill = Color.FromRgb(221, 221, 221),
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderType = BorderType.BorderThickness,
                Child = new TextBlock
                {
                    MaxWidth = maxWidth,
                    Height = 18,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Foreground = Color.FromRgb(141, 203, 245),
                    FontSize = 14,
                    Bindings =
                    {
                        { "Text", Cell.Column.Binding.SourcePropertyName, null, BindingMode.OneWay }
                    }
                }
            });
            Commands.Add("MouseDown", (a, b) => Focus());
        }
    }
}
