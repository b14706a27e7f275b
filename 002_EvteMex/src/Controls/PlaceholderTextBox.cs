/*
 * A text box that lays a gray, click-through hint label over its scrolling text area, shown only
 * while Text is null or empty.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;

namespace Controls
{
    class PlaceholderTextBox : TextBox
    {
        internal int TopOffset;
        internal int PlaceholderTop;
        string placeholderForeground;
        internal TextBoxView GetTextBoxView() { return TextBoxView; }
        internal string GetPlaceholderText() { return placeholderForeground; }
        internal void SetPlaceholderText(string e) { placeholderForeground = e; }
        /// <summary>
        /// TopOffset, PlaceholderTop and the stored color are read only here when the template is
        /// built, so later changes to them do not move or recolor existing parts.
        /// </summary>
        protected override void InitializeComponent()
        {
            ScrollViewer presenter = new ScrollViewer(){MarginTop = (FloatField)TopOffset, Width = (FloatField)"100%", Height = (FloatField)"100%", Name = "Presenter", PresenterFor = this, Content = TextBoxView};
            presenter.Bindings.Add("VerticalScrollBarValue", "VerticalScrollBarValue", this, BindingMode.TwoWay);
            presenter.Bindings.Add("HorizontalScrollBarValue", "HorizontalScrollBarValue", this, BindingMode.TwoWay);
            Children.Add(new Border(){BorderStroke = default(Stroke), Margin = default(Thickness), Child = presenter});
            TextBlock placeholderBlock = new TextBlock(){Name = "placeholderBlock", MarginLeft = (FloatField)8, MarginTop = (FloatField)PlaceholderTop, IsHitTestVisible = false, Foreground = (ViewFill)placeholderForeground};
            placeholderBlock.Bindings.Add(nameof(TextBlock.Text), nameof(Placeholder), this, BindingMode.TwoWay);
            placeholderBlock.Bindings.Add<string, Visibility>(nameof(TextBlock.Visibility), nameof(Text), this, BindingMode.TwoWay, (v) => String.IsNullOrEmpty(v) ? Visibility.Visible : Visibility.Collapsed);
            Children.Add(placeholderBlock);
        }

        internal string Placeholder
        {
            get { return this.GetValue<string>(nameof(Placeholder)); }
            set { this.SetValue<string>(value, nameof(Placeholder)); }
        }

        /// <summary>
        /// By default the hint sits 4 units down and 8 in from the left.
        /// </summary>
        public PlaceholderTextBox()
        {
            TopOffset = 0;
            PlaceholderTop = 4;
            placeholderForeground = "#808080";
        }
    }
}
