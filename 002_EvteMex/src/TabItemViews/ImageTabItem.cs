/*
 * Tab header with a blue 60-wide strip showing bound text and an 18×18 icon.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;

namespace TabItemViews
{
	internal class ImageTabItem : TabItem
	{
		private Image image;

		public ImageTabItem(Image image)
		{
			this.image = image;
		}

		protected override void InitializeComponent()
		{
			base.Width = 60f;
			Children.Add(new Border
			{
				Background = "#2d90ee",
				BorderFill = null,
				MarginLeft = -1f,
				MarginBottom = -1f,
				Width = 60f,
				Child = new ContentControl
				{
					MarginBottom = 5f,
					MarginLeft = 30f,
					MarginRight = 5f,
					MarginTop = 5f,
					Bindings =
					{
						{
							"DataContext.Text",
							"Content",
							this,
							BindingMode.OneWay,
							null,
							null,
							null,
							null
						},
						{
							"DataContext.IsConnected",
							"ShowHeader",
							this,
							BindingMode.OneWay,
							null,
							null,
							null,
							null
						}
					}
				}
			});
			Children.Add(new Picture
			{
				Source = image,
				Width = 18f,
				Height = 18f,
				MarginLeft = 8f,
				Stretch = Stretch.Fill
			});
		}
	}
}
