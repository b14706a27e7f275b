/*
 * A white control that shows a stored text in a wrapping text box and sizes itself to fit that
 * text. InitializeComponent copies the current text into the box once, then calls
 * AdjustSizeToText. After that, SetTooltipText only changes the field.
 */
using CPF;
using CPF.Controls;

using ESBasic;

using TextUtilities;
using Drawing = CPF.Drawing;

namespace EvteMex.Flat.Linux.Controls.Templates
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls.Templates/Stylesheet1.css")]
    public class ToolTipCustomize : Control
    {
        private string tooltipText;

        internal string GetTooltipText()
        {
            return tooltipText;
        }

        internal void SetTooltipText(string value)
        {
            tooltipText = value;
        }
 
    		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]		protected override void InitializeComponent()
        {
            this.Background = CPF.Drawing.Color.White;
            var __templateResult1 = this.Children;
            var __templateResult2 = new TextBox() {
            Margin = 10 ,
            Name = "TitleTextbox",
            PresenterFor = this,
            Text = string.IsNullOrEmpty(GetTooltipText()) ? "" : GetTooltipText(),
            MaxWidth = 160,
            WordWarp = true,
            BorderThickness = new Thickness(1),
            BorderFill = Drawing.Color.LightGray,
            BorderType = BorderType.BoxShadow,
            VScrollBarVisibility = ScrollBarVisibility.Hidden};
            __templateResult1.Add<TextBox>(__templateResult2);
            AdjustSizeToText();
        }
    
    		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]		internal void AdjustSizeToText()
        {
            TextBox textBlock = new TextBox();

            Drawing.Font f = new Drawing.Font(textBlock.FontFamily, textBlock.FontSize, textBlock.FontStyle);

            // Measures the text with a fresh TextBox's default font, wrapped at 160 to match the
            // box's MaxWidth. For example, a 100×40 result gives Width 108 and Height 40 plus one
            // line height plus 16.
            Drawing.Size size = TextMeasurer.MeasureText(GetTooltipText(), f, 160);
    
            this.Width = size.Width + 8;
            this.Height = size.Height + f.DefaultLineHeight + 16;
            textBlock.Text = GetTooltipText();
        }
    	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]			public ToolTipCustomize()
        {
        }
    }
}
