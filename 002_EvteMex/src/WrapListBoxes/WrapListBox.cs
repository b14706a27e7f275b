/*
 * Lays items out in a wrap panel named Items, inside a virtualization presenter when virtualizing.
 */
using CPF;
using CPF.Controls;
using CPF.Design;

namespace WrapListBoxes
{
	[DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls/Stylesheet1.css")]
	internal class WrapListBox : ListBox
	{
		protected override void InitializeComponent()
		{
			WrapPanel wrapPanel = new WrapPanel
			{
				Name = "Items",
				PresenterFor = this,
				Height = 30f,
				Width = 30f
			};
			if (base.IsVirtualizing)
			{
				Children.Add(new WrapPanel
				{
					Width = 30f,
					Height = 30f,
					Children = 
					{
						new VirtualizationPresenter<ListBoxItem>
						{
							Child = wrapPanel,
							PresenterFor = this
						}
					}
				});
				return;
			}
			Children.Add(new WrapPanel
			{
				Width = 30f,
				Height = 30f,
				Children = 
				{
					wrapPanel
				}
			});
		}

		public WrapListBox()
		{
		}
	}
}
