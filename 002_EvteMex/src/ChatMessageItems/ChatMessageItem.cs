/*
 * Builds a chat list row from its FileItem data context. It first picks a height for the lower
 * text rows from SortOrder: measured text height for 0, image height capped at 100 for 1, and 0
 * otherwise. It then lays out bound text blocks, a separator and a picture. Right-tapping the
 * middle column opens the folder of the path held in the content presenter's Tag.
 */
namespace ChatMessageItems
{
    using CPF;
    using CPF.Controls;
    using CPF.Design;
    using CPF.Drawing;
    using FileItems;
    using Resources;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using Utilities;
    [DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls.Templates/Stylesheet1.css")]
    internal class ChatMessageItem : ListBoxItem
    {
        public ChatMessageItem()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            this.Width = "100%";
            int num = 0;
            int num2 = 0;
            FileItem dataContext = (FileItem) base.DataContext;
            if (dataContext.SortOrder == 0L)
            {
                num = MeasureTextHeight(dataContext.content);
            }
            else if (dataContext.SortOrder == 1L)
            {
                int num3 = this.GetImageHeight(dataContext.contentImg);
                if (num3 >= 100)
                {
                    num = 100;
                }
                else
                {
                    num = num3;
                }
            }
            base.Children.Add(new Grid
            {
                Size = SizeField.Fill,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 41 },
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = 41 }
                },
                Children =
                {
                    new StackPanel
                    {
                        Cursor = Cursors.Hand,
                        Size = SizeField.Fill,
                        Children =
                        {
                            new Grid
                            {
                                MarginLeft = 0,
                                MarginTop = 0,
                                Size = SizeField.Fill,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        MarginLeft = 43,
                                        MarginTop = 24,
                                        FontSize = 14f,
                                        Bindings = { { "Text", "LabelText" } },
                                        MaxWidth = 350,
                                        Height = 14,
                                        TextTrimming = TextTrimming.CharacterEllipsis
                                    },
                                    new TextBlock
                                    {
                                        MarginTop = 24,
                                        MarginRight = 0,
                                        FontSize = 13f,
                                        Foreground = Color.FromRgb(178, 178, 178),
                                        Bindings = { { "Text", "LabelText" } },
                                        MaxWidth = 90,
                                        TextTrimming = TextTrimming.CharacterEllipsis
                                    }
                                }
                            },
                            new TextBlock
                            {
                                Name = "PART_ContentControl",
                                PresenterFor = this,
                                MarginTop = 3,
                                MarginLeft = 43,
                                FontSize = 12f,
                                Foreground = Color.FromRgb(178, 178, 178),
                                Bindings =
                                {
                                    { "Text", "Footer" },
                                    { StringDecryptor.GetStringAt(42216), StringDecryptor.GetStringAt(45172) }
                                },
                                MaxWidth = 350,
                                Height = num
                            },
                            new TextBlock
                            {
                                MarginTop = 3,
                                MarginLeft = 43,
                                FontSize = 12f,
                                Foreground = Color.FromRgb(240, 98, 28),
                                Bindings = { { "Text", "TimeString" } },
                                MaxWidth = 350,
                                Height = num
                            },
                            new TextBlock
                            {
                                MarginTop = 1,
                                MarginRight = 0,
                                FontSize = 12f,
                                Foreground = Color.FromRgb(178, 178, 178),
                                Bindings = { { "Text", "FootTime" } },
                                MaxWidth = 350,
                                Height = num
                            },
                            new Border
                            {
                                MarginTop = 18,
                                Height = 2,
                                Width = "100%",
                                Background = Color.FromRgb(236, 236, 236),
                                BorderThickness = "1",
                                BorderType = BorderType.BorderThickness
                            }
                        },
                        Commands = { { "RightTap", new Action<CpfObject, object>(this.OpenFolder) } },
                        Attacheds = { { Grid.ColumnIndex, 1 } }
                    }
                }
            });
            base.Children.Add(new Picture
            {
                IsAntiAlias = true,
                Stretch = Stretch.UniformToFill,
                Width = 32,
                Height = 42,
                Margin = new Thickness(8f, 8f, 8f, 8f),
                Bindings = { { "Tag", "Image" } }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int MeasureTextHeight(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            Font font = new Font(StringDecryptor.GetStringAt(1692), 14f, FontStyles.Regular);
            Size size = DrawingFactory.Default.MeasureString(text, font);
            if (size.Width > 350f)
            {
                // Text 800 wide gives 800/350 = 2 lines, and the remainder of 100 adds a third, so
                // the result is 54.
                int lines = (int) size.Width / 350;
                if (size.Width % 350f > 0f)
                {
                    lines++;
                }
                return lines * 18;
            }
            return 18;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetImageHeight(string imagePath)
        {
            // The bitmap is disposed once its height is read, so the image file is not held open.
            using (Bitmap bitmap = new Bitmap((Image) imagePath))
            {
                return bitmap.Height;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenFolder(CpfObject sender, object args)
        {
            try
            {
                TextBlock presenterByName = base.FindPresenterByName<TextBlock>("PART_ContentControl");
                // A null Tag throws here, and the catch below reports it in a message box instead
                // of letting it propagate.
                string path = presenterByName.Tag.ToString();
                // Paths that no longer exist are ignored silently, with no message shown.
                if (!File.Exists(path))
                {
                    return;
                }
                UiResources.OpenPath(ESBasic.Helpers.FileHelper.GetFileDirectory(path), false);
            }
            catch (Exception exception)
            {
                MessageBox.Show("打开文件夹失败：" + exception.Message, null, null);
            }
        }
    }
}
