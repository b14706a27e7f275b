using CPF;
using CPF.Animation;
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using CPF.Input;
using CPF.Platform;
using CPF.Shapes;
using CPF.Styling;

namespace MenuItems
{
	[DesignerLoadStyleAttribute("res://EvteMex.Flat.Linux/Stylesheet3.css")]
	class PanelMenuItem : CPF.Controls.MenuItem
	{
		protected override void InitializeComponent()
		{
			var itemsPanel =  this.ItemsPanel.CreateElement();
			itemsPanel.Name = "Panel";
			itemsPanel.PresenterFor = this;
			itemsPanel.Width = 150;
			
			var iconPresenter = new ContentControl
			{
				MarginLeft = 0,
				Height = 25
			};
			iconPresenter.Bindings.Add(nameof(ContentControl.Content), nameof(Icon), this, BindingMode.OneWay);
			iconPresenter.Bindings.Add(nameof(ContentControl.Template), nameof(IconTemplate), this, BindingMode.OneWay);
			
			this.Children.Add(new Panel
			{
				MarginLeft = 30,
				MarginRight = 5,
				MarginBottom = 3,
				MarginTop = 3,
				Name = "Main",
				Children =
				{
					iconPresenter
				}
			});
			this.PopupPanel.Children.Add(itemsPanel);
			
			MarginLeft 				= 0;
			MarginRight 			= 0;
			Triggers.Add(new Trigger()
			{
				Property 		 = nameof(IsPointerOver),
				PropertyConditions = e => (bool)e,
				Setters = 
				{
				  {nameof(Background), "#f7f7f7" }
				}
			});
			
		}
	}
}
