using CPF;
using CPF.Drawing;
using CPF.Controls;
using FileItems;

namespace ChatItems
{
	partial class ChatListItem
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void InitializeComponent()
		{
			this.Width = 320;
			this.MouseDown += ItemMouseDown;
			#region <<Cpf.Tools.Generator.Client.Control.ControlInstanceGenerator>>
			int pictureHeight = 0;
			CPF.Visibility pictureVisibilitysC = CPF.Visibility.Collapsed;
			CPF.Visibility pictureVisibilitysT = CPF.Visibility.Collapsed;

			FileItem dataContext = ((FileItem)(this.DataContext));
			sortOrder = dataContext.SortOrder;
			if (dataContext.SortOrder == 0)
			{//消息提示
				pictureVisibilitysT = CPF.Visibility.Visible;
			}
			else
			if (dataContext.SortOrder == 1)//图片
			{
				int pictureHeightC = GetImageHeight(dataContext.contentImg);

				if (pictureHeightC >= 100)
					pictureHeight = 100;
				else
					pictureHeight = pictureHeightC;
			}
			else
			{
				pictureVisibilitysC = CPF.Visibility.Visible;

			}


			CPF.Controls.Grid rootGrid = new CPF.Controls.Grid();
			rootGrid.Size = CPF.SizeField.Fill;
			this.Children.Add(rootGrid);
			((CPF.Controls.Grid)rootGrid).ColumnDefinitions.Add(new CPF.Controls.ColumnDefinition()
			{
				Width = 41
			});
			((CPF.Controls.Grid)rootGrid).ColumnDefinitions.Add(new CPF.Controls.ColumnDefinition());
			((CPF.Controls.Grid)rootGrid).ColumnDefinitions.Add(new CPF.Controls.ColumnDefinition()
			{
				Width = 41
			});

			CPF.Controls.StackPanel contentPanel = new CPF.Controls.StackPanel();
			contentPanel.Size = CPF.SizeField.Fill;
			rootGrid.Children.Add(contentPanel);

			CPF.Controls.Grid headerGrid = new CPF.Controls.Grid();
			headerGrid.MarginLeft = 0;
			headerGrid.MarginTop = 16;
			headerGrid.Width = 320;
			contentPanel.Children.Add(headerGrid);

			CPF.Controls.TextBlock nameText = new CPF.Controls.TextBlock();
			nameText.FontSize = 14;
			nameText.Foreground = CPF.Drawing.Color.FromRgb((byte)185, (byte)169, (byte)200);
			nameText.MarginLeft = 43;
			nameText.Bindings.Add(nameof(CPF.Controls.TextBlock.Text), nameof(FileItem.mainStr));
			nameText.MaxWidth = 350;
			nameText.Height = 14;
			nameText.TextTrimming = CPF.Drawing.TextTrimming.Character;
			headerGrid.Children.Add(nameText);

			CPF.Controls.TextBlock timeText = new CPF.Controls.TextBlock();
			timeText.FontSize = 14;
			timeText.Foreground = CPF.Drawing.Color.FromRgb((byte)185, (byte)169, (byte)200);
			timeText.MarginRight = 0;
			timeText.Bindings.Add(nameof(CPF.Controls.TextBlock.Text), nameof(FileItem.dateStr));
			timeText.MaxWidth = 90;
			timeText.TextTrimming = CPF.Drawing.TextTrimming.Character;
			headerGrid.Children.Add(timeText);

			CPF.Controls.TextBox content = new CPF.Controls.TextBox();
			content.HScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden;
			content.VScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden;
			content.Name = "content";
			content.PresenterFor = this;
			content.WordWarp = true;
			content.IsReadOnly = true;
			content.MarginTop = 5;
			content.MarginLeft = 43;
			content.MinHeight = 30;
			content.Width = 300;
			content.Visibility = pictureVisibilitysT;
			contentPanel.Children.Add(content);

			CPF.Controls.Picture picture = new CPF.Controls.Picture();
			picture.Name = "LzVpIRVXxI";
			picture.PresenterFor = this;
			picture.MarginTop = 5;
			picture.MarginLeft = 43;
			picture.MaxHeight = 100;
			picture.MaxWidth = 100;
			picture.Height = pictureHeight;
			picture.Cursor = CPF.Cursors.Hand;
			picture.Stretch = CPF.Controls.Stretch.Uniform;
			picture.Bindings.Add(nameof(CPF.Controls.Picture.Source), nameof(FileItem.contentImg));
			picture.Commands.Add("Click", OpenImagePreview);
			contentPanel.Children.Add(picture);

			var previewGrid = new CPF.Controls.Grid();
			previewGrid.Classes = "preview_background";
			previewGrid.MarginTop = 5;
			previewGrid.MarginLeft = 43;
			previewGrid.Visibility = pictureVisibilitysC;
			previewGrid.Width = 220;
			previewGrid.Height = 100;
			previewGrid.Background = CPF.Drawing.Color.White;
			previewGrid.BorderThickness = new CPF.Thickness(1, 1, 1, 1);
			previewGrid.BorderFill = CPF.Drawing.Color.FromRgb((byte)231, (byte)231, (byte)231);
			previewGrid.BorderType = CPF.Controls.BorderType.BorderThickness;
			contentPanel.Children.Add(previewGrid);

			CPF.Controls.TextBlock titleText = new CPF.Controls.TextBlock();
			titleText.MarginLeft = 13;
			titleText.MarginTop = 20;
			titleText.FontSize = 13;
			titleText.Bindings.Add(nameof(CPF.Controls.TextBlock.Text), "Title");
			titleText.MaxWidth = 140;
			titleText.Height = 10;
			titleText.TextTrimming = CPF.Drawing.TextTrimming.Character;
			previewGrid.Children.Add(titleText);

			CPF.Controls.TextBlock authorText = new CPF.Controls.TextBlock();
			authorText.MarginLeft = 14;
			authorText.MarginTop = 40;
			authorText.FontSize = 11;
			authorText.Foreground = CPF.Drawing.Color.FromRgb((byte)178, (byte)178, (byte)178);
			authorText.MaxWidth = 90;
			authorText.Bindings.Add(nameof(CPF.Controls.TextBlock.Text), "Author");
			previewGrid.Children.Add(authorText);

			CPF.Controls.TextBlock platformText = new CPF.Controls.TextBlock();
			platformText.MarginLeft = 14;
			platformText.MarginTop = 40;
			platformText.FontSize = 11;
			platformText.Foreground = CPF.Drawing.Color.FromRgb((byte)240, (byte)98, (byte)28);
			platformText.MaxWidth = 90;
			platformText.Bindings.Add(nameof(CPF.Controls.TextBlock.Text), "Platform");
			previewGrid.Children.Add(platformText);

			CPF.Controls.Picture previewImage = new CPF.Controls.Picture();
			previewImage.MarginLeft = 173;
			previewImage.MarginTop = 19;
			previewImage.Bindings.Add(nameof(CPF.Controls.Picture.Source), "ImageUrl");
			previewImage.Stretch = CPF.Controls.Stretch.UniformToFill;
			previewImage.Width = 32;
			previewImage.Height = 42;
			previewGrid.Children.Add(previewImage);

			CPF.Controls.Border previewLine = new CPF.Controls.Border();
			previewLine.Height = 1;
			previewLine.Width = 320;
			previewLine.Background = CPF.Drawing.Color.FromRgb((byte)247, (byte)247, (byte)247);
			previewLine.MarginTop = 74;
			previewLine.BorderThickness = new CPF.Thickness(0, 1, 0, 0);
			previewLine.BorderType = CPF.Controls.BorderType.BorderThickness;
			previewGrid.Children.Add(previewLine);

			CPF.Controls.TextBlock newsText = new CPF.Controls.TextBlock();
			newsText.MarginLeft = 12;
			newsText.MarginTop = 80;
			newsText.FontSize = 11;
			newsText.Foreground = CPF.Drawing.Color.FromRgb((byte)178, (byte)178, (byte)178);
			newsText.Text = "新闻";
			newsText.MaxWidth = 90;
			newsText.TextTrimming = CPF.Drawing.TextTrimming.Character;
			previewGrid.Children.Add(newsText);

			CPF.Controls.Grid footerGrid = new CPF.Controls.Grid();
			footerGrid.Width = 320;
			footerGrid.ColumnDefinitions.Add(new CPF.Controls.ColumnDefinition()
			{
				Width = 43
			});
			footerGrid.ColumnDefinitions.Add(new CPF.Controls.ColumnDefinition());
			contentPanel.Children.Add(footerGrid);

			CPF.Controls.Border footerLine = new CPF.Controls.Border();
			footerLine.MarginTop = 16;
			footerLine.Height = 2;
			footerLine.Width = 320;
			footerLine.Background = CPF.Drawing.Color.FromRgb((byte)236, (byte)236, (byte)236);
			footerLine.BorderThickness = new CPF.Thickness(0, 1, 0, 0);
			footerLine.BorderType = CPF.Controls.BorderType.BorderThickness;
			footerLine.Attacheds.Add(CPF.Controls.Grid.ColumnIndex, 1);
			footerGrid.Children.Add(footerLine);

			contentPanel.Attacheds.Add(CPF.Controls.Grid.ColumnIndex, 1);

			CPF.Controls.Picture avatar = new CPF.Controls.Picture();
			avatar.Width = 32;
			avatar.Height = 32;
			avatar.IsAntiAlias = true;
			avatar.Stretch = CPF.Controls.Stretch.Fill;
			avatar.Margin = new CPF.Thickness(9, 15, 0, 0);
			avatar.Bindings.Add(nameof(CPF.Controls.Picture.Source), nameof(FileItem.Picture));
			this.Children.Add(avatar);
			#endregion
		}
	}
}
