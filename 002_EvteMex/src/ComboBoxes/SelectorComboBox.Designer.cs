using System;
using CPF;
using CPF.Animation;
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using CPF.Input;
using CPF.Platform;
using CPF.Shapes;
using CPF.Styling;

namespace ComboBoxes
{
	[DesignerLoadStyleAttribute("res://EvteMex.Flat.Linux/Stylesheet3.css")]
	class SelectorComboBox : CPF.Controls.ComboBox
	{
		protected override void InitializeComponent()
		{
			var textBlock = new TextBlock
			{
				MarginLeft      = 23,
				MarginRight     = 15,
				VerticalAlignment = CPF.Controls.VerticalAlignment.Center,
				MaxHeight       = 22,
				TextTrimming    = CPF.Drawing.TextTrimming.CharacterEllipsis,
			};
			textBlock.Bindings.Add<bool, CPF.Visibility>(nameof(Visibility), nameof(Visibility), this, BindingMode.OneWay, visible => visible ? CPF.Visibility.Collapsed : CPF.Visibility.Visible);
			textBlock.Bindings.Add(nameof(TextBlock.Text), nameof(SelectedValue), this, BindingMode.OneWay, SelectedValueConvert);
			Children.Add(textBlock);
			
			var textBox = new TextBox
			{
				MarginLeft      = 3,
				MarginRight     = 15,
				AcceptsReturn   = false,
				HScrollBarVisibility = ScrollBarVisibility.Hidden,
				VScrollBarVisibility = ScrollBarVisibility.Hidden
			};
			textBox.Bindings.Add<bool, CPF.Visibility>(nameof(Visibility), nameof(Visibility), this, BindingMode.OneWay, visible => visible ? CPF.Visibility.Visible : CPF.Visibility.Collapsed);
			textBox.Bindings.Add(nameof(TextBox.Text), nameof(SelectedValue), this, BindingMode.OneWay, SelectedItemsToText);
			textBox.Bindings.Add<float, FloatField>("CaretIndex", "CaretIndex", (byte)0, BindingMode.OneWay, e => e + 2f);
			textBox.Commands.Add(nameof(TextBox.Text), TextBoxTextToSelectValue);
			Children.Add(textBox);
			
			Children.Add(new Polyline
			{
				MarginRight     = 5,
				Points =
				{
					new CPF.Drawing.Point(0, 0),
					new CPF.Drawing.Point(4, 4),
					new CPF.Drawing.Point(8, 0),
				},
				IsAntiAlias = true
			});
			
			DropDownPanel.MarginBottom   = 1;
			DropDownPanel.MinHeight 	 = 20;
			DropDownPanel.MaxWidth 		 = 500;
			DropDownPanel[nameof(Width)] = (BindingDescribe)((object)this, nameof(Width), new Func<object, object>(e => (FloatField)e));
			
			var itemsPanel =  this.ItemsPanel.CreateElement();
			itemsPanel.Name = "Panel";
			itemsPanel.PresenterFor = this;
			itemsPanel.Width = 0;
			itemsPanel.MarginTop = 0;
			
			if (!IsVirtualizing)
			{
				DropDownPanel.Children.Add(new Border
				{
					Name = "border",
					MarginTop = 0,
					Width = 0,
					Height = 0,
					BorderFill = "#999999",
					Background = "#7f7f7f",
					Child = new ScrollViewer
					{
						MarginTop = 0,
						Width = 0,
						Content = itemsPanel,
						MaxHeight = 300
					}
				});
			}
		}
	}
}
