/*
 * Lets the signed-in user choose a head image, either by cycling through a built-in image array or
 * by cropping a local picture, and submits the choice when the window closes. Once outside design
 * mode, InitializeComponent reads the user's stored index, where a negative value means a custom
 * image. The fields headImageIndex, useCustomImage and headImage hold the pending choice until
 * Confirm_Click compares it with the stored data and sends a change only if it differs.
 */
using System;
using EvteMex;
using BaseWindows;
using Imaging;
using ImagePreview2;
using Dialogs3;
using CPF;
using CPF.Controls;
using CPF.Drawing;

namespace HeadImageSelection
{
	internal class HeadImageWindow : FocusingWindow
	{
		public Picture TopButtonIcon;

		private CydebexUser currentUser = new CydebexUser();

		private Picture headImagePicture;

		/// <summary>
		/// True when the shown image came from a local file or the stored index was negative.
		/// </summary>
		private bool useCustomImage = false;

		private int headImageIndex = 0;

		private Image headImage;

		public HeadImageWindow()
		{
			currentUser = Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf();
		}

		protected override void InitializeComponent()
		{
			base.Title = "info";
			Width = 280f;
			Height = 300f;
			base.Background = null;
			Children.Add(new Panel
			{
				BorderThickness = new Thickness(1f, 1f, 1f, 1f),
				BorderFill = Color.FromRgb(212, 212, 212),
				BorderType = BorderType.Round,
				ClipToBounds = true,
				Background = new ViewFill("#ffffff"),
				MarginRight = 0f,
				Width = 280f,
				Height = 280f,
				Children = 
				{
					new Panel
					{
						Height = 30f,
						Width = 280f,
						Background = new ViewFill("#51595f"),
						MarginTop = 0f,
						Children = 
						{
							new TextBlock
							{
								Text = "info",
								MarginLeft = 6f,
								Foreground = Color.White
							},
							new Button
							{
								MarginTop = 0f,
								Name = "closeBtn",
								PresenterFor = this,
								MarginRight = 0f,
								Classes = "topbtn",
								Width = 28f,
								Height = 28f,
								ToolTip = "关闭",
								Commands = 
								{
									{
										"PointerEnter",
										delegate(CpfObject sender, object args)
										{
											TopButtonEnter();
										}
									},
									{
										"PointerLeave",
										delegate(CpfObject sender, object args)
										{
											TopButtonLeave();
										}
									},
									{
										"Tapped",
										delegate(CpfObject sender, object args)
										{
											btn_close_Click();
										}
									}
								},
								Content = new Picture
								{
									Name = "HuTTYjoNZ5",
									PresenterFor = this,
									Width = 20f,
									Height = 20f,
									Source = "file|Talk.UI.Resources.png;assembly=Flat.UI"
								}
							}
						},
						Commands = 
						{
							{
								"Tapped",
								delegate(CpfObject sender, object args)
								{
									TitleBar_Tapped(sender, args);
								}
							}
						}
					},
					new Panel
					{
						MarginTop = 30f,
						Width = 280f,
						Height = 250f,
						Children = 
						{
							new Picture
							{
								Name = "aysthHTPH",
								PresenterFor = this,
								MarginLeft = 103f,
								MarginTop = 16f,
								Width = 200f,
								Height = 200f,
								Stretch = Stretch.Uniform,
								Source = "file|TemporaryUserData.png"
							},
							new Button
							{
								Classes = "class3",
								CornerRadius = "3,3,3,3",
								MarginBottom = 10,
								MarginLeft = 160f,
								Width = 22f,
								Height = 22f,
								ToolTip = "更换头像",
								Content = new Picture
								{
									Stretch = Stretch.Fill,
									Source = "file|HeadImage.png"
								},
								Commands = 
								{
									{
										"Tapped",
										delegate(CpfObject sender, object args)
										{
											NextHeadImage();
										}
									}
								}
							},
							new Button
							{
								Visibility = Visibility.Collapsed,
								Classes = "class4",
								CornerRadius = "3,3,3,3",
								MarginBottom = 30,
								MarginLeft = 190f,
								Width = 22f,
								Height = 22f,
								ToolTip = "导出用户信息",
								Content = new Picture
								{
									Stretch = Stretch.Fill,
									Source = "file|ExportUser.png"
								},
								Commands = 
								{
									{
										"Tapped",
										delegate(CpfObject sender, object args)
										{
											ExportUserInfo();
										}
									}
								}
							},
							new Button
							{
								Classes = "class3",
								CornerRadius = "100,100,100,100",
								MarginBottom = 10,
								MarginLeft = 220f,
								Width = 22f,
								Height = 22f,
								ToolTip = "选择本地文件",
								Content = new Picture
								{
									Stretch = Stretch.Fill,
									Source = "file|GroupMembers.png"
								},
								Commands = 
								{
									{
										"Tapped",
										delegate(CpfObject sender, object args)
										{
											SelectLocalImage();
										}
									}
								}
							}
						}
					}
				}
			});
			LoadStyleFile(string.Format("file|{0}.style;component/main/style/TalkStyle.sml", ""), false);
			
			if (!base.DesignMode)
			{
				Icon = Assets.AvatarCache.GetStatusIconSheet();
				headImagePicture = FindPresenterByName<Picture>("aysthHTPH");
				TopButtonIcon = FindPresenterByName<Picture>("HuTTYjoNZ5");
				if (Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().HeadImageIndex >= 0)
				{
					headImageIndex = Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().HeadImageIndex;
				}
				else
				{
					useCustomImage = true;
				}
				SetHeadImage(Assets.AvatarCache.GetHeadImage(Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf()));
				Assets.AvatarCache.GetLogger().LogWithTime("Modify user head image.");
			}
		}

		private void btn_close_Click()
		{
			Confirm_Click();
			Close();
		}

		public void TopButtonEnter()
		{
			TopButtonIcon.Source = "file|closeAct.png";
		}

		public void TopButtonLeave()
		{
			TopButtonIcon.Source = "file|Talk.UI.Resources.png;assembly=Flat.UI";
		}

		private void Confirm_Click()
		{
			try
			{
				if (!Client2.AppServices.GetChatContext().Connected)
				{
					Notifier.ShowMessage("Unable to operate when unlinked.");
				}
				else
				{
					CydebexUser cydebexUser = Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf();
					if (useCustomImage)
					{
						// Custom images are stored under a negative index, so -1 makes the
						// comparison and upload below treat the image as custom data.
						headImageIndex = -1;
					}
					bool flag = false;
					byte[] array = null;
					// A changed index always counts as a change, but only a custom image sends
					// bytes; a built-in index is sent with a null array.
					if (headImageIndex != cydebexUser.HeadImageIndex)
					{
						flag = true;
						if (headImageIndex < 0)
						{
							array = e2KfFTeZx89GM2qPQ4b.ImageHelper.ImageToBytes(headImage);
						}
					}
					else if (headImageIndex < 0)
					{
						// Same custom index: the encoded bytes are compared with the stored data,
						// and a length mismatch or any differing byte marks a change.
						array = e2KfFTeZx89GM2qPQ4b.ImageHelper.ImageToBytes(headImage);
						flag = (array.Length != cydebexUser.HeadImageData.Length);
						if (!flag)
						{
							for (int i = 0; i < array.Length; i++)
							{
								if (array[i] != cydebexUser.HeadImageData[i])
								{
									flag = true;
									break;
								}
							}
						}
					}
					if (flag)
					{
						Client2.AppServices.GetChatContext().Session().ChangeMyHeadImage(headImageIndex, array);
						ChatRegistry.ChatSessionCache.AvatarCache.RemoveAvatar(Client2.AppServices.GetRapidPassiveEngine().CurrentUserID);
					}
					DialogResult = true;
					Close();
				}
			}
			catch (Exception ex)
			{
				// On failure Confirm_Click leaves the window open, but btn_close_Click still
				// closes it afterwards.
				Notifier.ShowMessage("modify headimage faild:" + ex.Message);
			}
		}

		private void NextHeadImage()
		{
			// Wraps around, e.g. with 5 images index 4 becomes 0.
			headImageIndex = (headImageIndex + 1) % Assets.AvatarCache.GetHeadImageArray().Length;
			SetHeadImage(Assets.AvatarCache.GetHeadImageArray()[headImageIndex]);
			useCustomImage = false;
		}

		private void ExportUserInfo()
		{
		}

		private void SelectLocalImage()
		{
			AppResources.ResourceDialogs.OpenFilteredFilesAsync(this, "Select local Picture.", GlobalConsts.ImageExtensions, false, async delegate(string[] paths)
			{
				if (paths.Length != 0 && !string.IsNullOrEmpty(paths[0]))
				{
					ImagePreviewWindow previewWindow = new ImagePreviewWindow(paths[0], "");
					// Only a true dialog result applies the picture.
					if (System.Convert.ToBoolean(await Imaging.ControlExtensions.ShowDialogCentered(previewWindow, this).ConfigureAwait(true)))
					{
						useCustomImage = true;
						int width = previewWindow.GetPreviewImage().Width;
						int height = previewWindow.GetPreviewImage().Height;
						int x = 0;
						int y = 0;
						int num = 120;
						int num2 = width;
						int num3 = height;
						Bitmap bitmap;
						// Larger images are cropped to a centred square of the shorter side and
						// drawn into at most 120x120, e.g. 300x200 takes the 200x200 square at
						// x=50, y=0; images within 120x120 are copied whole.
						if (width > 120 || height > 120)
						{
							int num4 = (width >= height) ? height : width;
							num2 = num4;
							num3 = num4;
							if (num4 > 120)
							{
								num4 = 120;
							}
							bitmap = new Bitmap(num4, num4);
						}
						else
						{
							bitmap = new Bitmap(num2, num3);
						}
						using (DrawingContext drawingContext = DrawingContext.FromBitmap(bitmap))
						{
							if (width > num)
							{
								x = (width - num2) / 2;
							}
							if (height > num)
							{
								y = (height - num3) / 2;
							}
							drawingContext.DrawImage(previewWindow.GetPreviewImage(), new Rect(0f, 0f, bitmap.Width, bitmap.Height), new Rect(x, y, num2, num3), 1f);
						}
						SetHeadImage(bitmap);
					}
				}
			});
		}

		private void SetHeadImage(Image image)
		{
			headImage = image;
			headImagePicture.Source = headImage;
		}

		private void TitleBar_Tapped(CpfObject sender, object args)
		{
			DragMove();
		}
	}
}
