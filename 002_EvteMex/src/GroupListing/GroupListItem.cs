using CPF.Controls;
using CPF.Design;
using CPF.Styling;
using CPF.Drawing;
using EvteMex.Flat.Linux.Views;
using Resources;

namespace GroupListing
{
#if RELEASE
	[DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls/Stylesheet1.css")]
#endif
	class GroupListItem : ListBoxItem
	{
        protected override void InitializeComponent()
        {
            base.Width = 68f;
            base.Height = 60f;
            base.Background = new CPF.Drawing.SolidColorBrush(0xf2f3f4);

            this.Children.Add(new CPF.Controls.Picture()
            {
                MarginTop = 5f,
                Width = 34f,
                Height = 34f,
                Stretch = CPF.Controls.Stretch.Fill,
                Cursor = CPF.Cursors.Hand,
                IsAntiAlias = true
            }.Bind(CPF.Controls.Picture.SourceProperty, "ImageObj")
             .Bind(StringDecryptor.GetStringAt(30464), StringDecryptor.GetStringAt(11768)));

            this.Children.Add(new CPF.Controls.TextBlock()
            {
                MarginBottom = 0f,
                MaxWidth = 60f,
                MaxHeight = 20,
                TextTrimming = CPF.Drawing.TextTrimming.Character,
            }.Bind(TextBlock.TextProperty, "DisplayName"));

            this.Triggers.Add(new CPF.Styling.Trigger()
            {
                Property = CPF.Controls.ListBoxItem.IsMouseOverProperty,
                PropertyConditions = o => (bool)o && !this.IsSelected,
                Setters =
                        {
                            { CPF.Controls.Control.BackgroundProperty, CPF.Drawing.Brushes.LightGray },
                        },
            });

        }
    }
}
