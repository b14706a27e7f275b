/*
 * Builds a fixed 310 by 240 dialog entirely in code. A 30-pixel title row holds a label and a
 * close button, and the body shows a picture, a name, read-only text and two buttons.
 * InitializeComponent creates the tree and then caches four named parts in fields, which
 * SetHeaderContent and the icon methods later write to. Button commands route to small handlers
 * that drag the window or swap the close icon.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Shapes;
using EvteMex;
using Controls;
using IconControls;

namespace EvteMex.Flat.Linux.Views
{
    public class Window1 : Window
    {
		/// <summary>
		/// These four fields stay null until InitializeComponent runs outside design mode, and
		/// every public method below dereferences them without checking.
		/// </summary>
		private Picture closeIcon;
		private Picture headerPicture;
		private TextBlock nameText;
		private PlaceholderTextBox contentTextBox;
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Window1()
        {    
		}
		
		/// <summary>
		/// Row 0 is fixed at 30 pixels and row 1 takes the rest. The bottom buttons are placed by
		/// right margin: OK's left edge is 21.1 + 53.5 = 74.6 from the right, so cancel, ending at
		/// 86.3, leaves an 11.7-pixel gap.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void InitializeComponent()
		{
			this.LoadStyleFile(Resources.StringDecryptor.GetStringAt(25596), false);
			
			this.Title = Resources.StringDecryptor.GetStringAt(5992);
			this.Width = (FloatField)310;
			this.Height = (FloatField)240;
			this.Background = (ViewFill)Color.White;
			this.BorderThickness = (Thickness)Resources.StringDecryptor.GetStringAt(4528);
			this.BorderFill = (ViewFill)Color.LightGray;
			this.BorderType = BorderType.BorderThickness;
			this.CornerRadius = (CornerRadius)Resources.StringDecryptor.GetStringAt(6000);
			
			this.Children.Add<Grid>(new Grid
			{
				Children =
				{
					new Panel
					{
						Size = SizeField.Fill,
						Children =
						{
							new TextBlock
							{
								Text = Resources.StringDecryptor.GetStringAt(6006),
								MarginLeft = (FloatField)6,
								Foreground = (ViewFill)Resources.StringDecryptor.GetStringAt(6018)
							},
							new Button
							{
								MarginTop = (FloatField)0,
								Name = Resources.StringDecryptor.GetStringAt(3184),
								PresenterFor = this,
								MarginRight = (FloatField)0,
								Classes = (Classes)Resources.StringDecryptor.GetStringAt(3204),
								Width = (FloatField)28,
								Height = (FloatField)28,
								ToolTip = Resources.StringDecryptor.GetStringAt(3224),
								Commands = 
								{
									{ Resources.StringDecryptor.GetStringAt(3232), Resources.StringDecryptor.GetStringAt(3256), null, new object[] { } },
									{ Resources.StringDecryptor.GetStringAt(3288), Resources.StringDecryptor.GetStringAt(3312), null, new object[] { } },
									{ Resources.StringDecryptor.GetStringAt(3772), new Action<CpfObject, object>(CloseButton_Click) }
								},
								Content = new Picture
								{
									Name = Resources.StringDecryptor.GetStringAt(3400),
									PresenterFor = this,
									Width = (FloatField)20,
									Height = (FloatField)20,
									Source = Resources.StringDecryptor.GetStringAt(3428)
								}		
							}			
						},
						Commands = 
						{
							{ Resources.StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(TitleBar_MouseDown) }
						},
						Attacheds = 
						{
							{ Grid.RowIndex, 0 }
						}			
					},
					new Grid
						{	
							Children =
							{
								new Picture
								{
									MarginLeft = (FloatField)23,
									MarginTop = (FloatField)16,
									Width = (FloatField)36,
									Height = (FloatField)36,
									Name = Resources.StringDecryptor.GetStringAt(25694),
									PresenterFor = this
								},
								new TextBlock
								{
									MarginLeft = (FloatField)70,
									MarginTop = (FloatField)30,
									FontSize = 15,
									Name = Resources.StringDecryptor.GetStringAt(25720),
									PresenterFor = this,
									MaxWidth = (FloatField)120,
									TextTrimming = TextTrimming.CharacterEllipsis
								},
								new PlaceholderTextBox
								{	
									MarginLeft = (FloatField)23,
									MarginTop = (FloatField)64,
									Width = (FloatField)272,
									Height = (FloatField)64,
									Name = Resources.StringDecryptor.GetStringAt(25746),
									PresenterFor = this,
									IsEnabled = false,
									BorderFill = Color.Transparent
								},
								new IconButton
								{
									Name = Resources.StringDecryptor.GetStringAt(6076),
									Commands = 
									{
										{ Resources.StringDecryptor.GetStringAt(3772), new Action<CpfObject, object>(CancelButton_Click) }
									},
									PresenterFor = this,
									Classes = (Classes)Resources.StringDecryptor.GetStringAt(3744),
									MarginRight = (FloatField)86.3f,
									MarginBottom = (FloatField)10.1f,
									Content = Resources.StringDecryptor.GetStringAt(1718),
									Width = (FloatField)54.3f,
									Height = (FloatField)25.9f
								},
								new IconButton
								{
									Name = Resources.StringDecryptor.GetStringAt(4618),
									Commands = 
									{
										{ Resources.StringDecryptor.GetStringAt(3772), new Action<CpfObject, object>(OkButton_Click) }
									},
									PresenterFor = this,
									Classes = (Classes)Resources.StringDecryptor.GetStringAt(3744),
									MarginBottom = (FloatField)10.1f,
									MarginRight = (FloatField)21.1f,
									Content = Resources.StringDecryptor.GetStringAt(5876),
									Width = (FloatField)53.5f,
									Height = (FloatField)25.9f
								}
							},							
							Size = SizeField.Fill,
							Attacheds = 
							{
								{ Grid.RowIndex, 1 }
							}		
						}
				},
				RowDefinitions = 
				{				
					new RowDefinition
					{
						Height = (GridLength)30
					},
					new RowDefinition
					{			
					}
				}
			});

			if (!this.DesignMode)
			{
				closeIcon = this.FindPresenterByName<Picture>(Resources.StringDecryptor.GetStringAt(3400));
				headerPicture = this.FindPresenterByName<Picture>(Resources.StringDecryptor.GetStringAt(25694));
				nameText = this.FindPresenterByName<TextBlock>(Resources.StringDecryptor.GetStringAt(25720));
				contentTextBox = this.FindPresenterByName<PlaceholderTextBox>(Resources.StringDecryptor.GetStringAt(25746));
			}
		}
		
		/// <summary>
		/// Fills the body row after construction. The name is trimmed with an ellipsis beyond 120
		/// pixels, and the text box is disabled, so it only displays the text.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal void SetHeaderContent(string name, Image image, string text)
        {
          	nameText.Text = name;
			headerPicture.Source = image;
			contentTextBox.Text = text;
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void TopButtonEnter()
		{
			// Swaps the close icon's image. TopButtonLeave and Btn_cancel_Click restore the source
			// the icon was created with.
			closeIcon.Source = Resources.StringDecryptor.GetStringAt(3886);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void TopButtonLeave()
		{
			closeIcon.Source = Resources.StringDecryptor.GetStringAt(3428);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Btn_cancel_Click()
		{
			closeIcon.Source = Resources.StringDecryptor.GetStringAt(3428);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Btn_ok_Click()
		{
			
		}
        
        /// <summary>
        /// The close button and the cancel button both end up here, and this handler only resets
        /// the close icon through Btn_cancel_Click.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CloseButton_Click(CpfObject sender,object args)
		{
			this.Btn_cancel_Click();
		}
		
		/// <summary>
		/// Bound to the title panel, so pressing anywhere in row 0 drags the whole window.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void TitleBar_MouseDown(CpfObject sender,object args)=>	this.DragMove();
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void CancelButton_Click(CpfObject sender,object args)=>	this.Btn_cancel_Click();
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OkButton_Click(CpfObject sender,object args)=>	this.Btn_ok_Click();
    }
}
