using CPF;
using CPF.Controls;
using CPF.Drawing;

namespace App.Grid.Status
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    class StatusCellTemplate : DataGridCellTemplate
    {
        protected override void InitializeComponent()
        {
            var maxWidth = (int)Cell.Column.Width.Value;
            CommandContext = this;
            Background = Color.Transparent;
            Width = 1f;
            Height = 37f;
            Children.Add(new Border
            {
                Width = 1f,
                Height = 1f,
                BorderFill = Color.FromRgb(221,221,221),
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderType = BorderType.BorderThickness,
                Child = new TextBlock
                {
                    Name = "textBlock",
                    MaxWidth = maxWidth,
                    Height = 18,
                    PresenterFor = this,
                    FontSize = 14,
                    FontStyle = FontStyles.Regular,
                    FontFamily = "Initial",
                    Bindings =
                    {
                        { "Text", Cell.Column.Binding.SourcePropertyName, null, BindingMode.OneWay }
                    },
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Commands =
                    {
                        { "PropertyChanged", (a, b) => IntialText(a, (CPFPropertyChangedEventArgs)b) }
                    }
                }
            });

            Commands.Add("MouseDown", (a, b) => Focus());
        }

        /// <summary>
        /// Runs on the text block's property changes; only a Text change after initialization
        /// recolours the status.
        /// </summary>
        private void IntialText(CpfObject sender, CPFPropertyChangedEventArgs e)
        {
            if (IsInitialized && e.PropertyName == "Text")
            {
                if (textStatus == null)
                {
                    textStatus = FindPresenterByName<TextBlock>("textBlock");
                }
                // Text other than these two leaves the previous colour in place.
                if (textStatus.Text == "在线")
                {
                    textStatus.Foreground = Color.FromRgb(0, 128, 0);
                }
                else if (textStatus.Text == "下线")
                {
                    textStatus.Foreground = Color.Red;
                }
            }
        }

        TextBlock textStatus;
        /// <summary>
        /// Colours the status once at startup, before any Text change arrives.
        /// </summary>
        protected override void OnInitialized()
        {
            textStatus = FindPresenterByName<TextBlock>("textBlock");
            if (textStatus.Text == "在线")
            {
                textStatus.Foreground = Color.FromRgb(0, 128, 0);
            }
            else if (textStatus.Text == "下线")
            {
                textStatus.Foreground = Color.Red;
            }
        }
    }
}
