using CPF;
using CPF.Animation;
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using CPF.Input;
using CPF.Platform;
using CPF.Shapes;
using CPF.Styling;

namespace ContextMenus
{
	[DesignerLoadStyleAttribute("res://EvteMex.Flat.Linux/Stylesheet3.css")]
	class BorderedContextMenu : CPF.Controls.ContextMenu
	{
		protected override void InitializeComponent()
		{
			var itemsPanel =  this.ItemsPanel.CreateElement();
			itemsPanel.Name = "Panel";
			itemsPanel.PresenterFor = this;
			itemsPanel.MarginLeft = 0;
			itemsPanel.Width = 0;
			
			this.Children.Add(new Border
			{
				Width = 0,
				Height = 0,
				Child = itemsPanel,
				ShadowBlur = 2,
				Background = "#7f7f7f",
				BorderFill = "#666666"
			});
		}
	}
}
