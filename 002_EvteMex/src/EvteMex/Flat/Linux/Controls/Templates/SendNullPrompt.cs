/*
 * Builds a fixed 114×34 context menu containing a single text label inside a rounded,
 * gray-bordered white box. It only lays out this content and adds no behavior.
 */
using CPF;
using CPF.Controls;
using Drawing = CPF.Drawing;

namespace EvteMex.Flat.Linux.Controls.Templates
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    public class SendNullPrompt : ContextMenu
    {
    		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]		protected override void InitializeComponent()
        {
            this.CommandContext = this;
            this.Width = 114;
            this.Height = 34;
            this.Background = null;
            var __templateResult1 = this.Children;
            var __templateResult2 = new Border() {
            Size = SizeField.Fill, 
            BorderFill = Drawing.Color.FromRgb(189, 189, 189), Background = Drawing.Color.White, CornerRadius = 4};
            var __templateResult3 = __templateResult2;
            var __templateResult4 = new Grid() {Size = SizeField.Fill};
            var __templateResult5 = ((Panel)__templateResult4).Children;
            __templateResult5.Add<TextBlock>(new TextBlock() {
            Text = "发消息"});
            __templateResult3.Child = __templateResult4;
            __templateResult1.Add<Border>(__templateResult2);
            if(!DesignMode)
            {
            }
        }
    	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]			public SendNullPrompt()
        {
        }
    }
}
