/*
 * Control whose only content is one fixed text label, with a designer stylesheet attached.
 */
using CPF.Controls;

namespace EvteMex.Flat.Linux.Controls
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls/Stylesheet1.css")]
	public class RecorePicControl:Control
	{
		protected override void InitializeComponent()
		{
			Children.Add(new TextBlock {Text = "复制控点"});
		}
	}
}
