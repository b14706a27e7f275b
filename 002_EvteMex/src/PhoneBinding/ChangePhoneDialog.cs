/*
 * Lets the user either unbind the current phone or bind a new one, confirmed by an SMS code. The
 * constructor builds the layout and looks up the named controls. Configure must then be called to
 * choose the mode. Before a code is sent, the trimmed phone text is copied into the SMS button. OK
 * runs Submit, which validates the input, calls the account API and, on success, stores the number
 * in DialogResult and on the self contact.
 */
using System;
using BaseWindows;
using Client2;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using Controls;
using Dialogs3;
using ESBasic;
using ESPlus.Rapid;
using Imaging;
using Resources;
using SmsVerification;
using TalkBase;
using Utilities;

namespace PhoneBinding
{
	internal class ChangePhoneDialog : FocusingWindow
	{
		private Picture closeIcon;

		private IRapidPassiveEngine rapidPassiveEngine;

		private TextBlock titleText;

		private TextBox phoneTextBox;

		private TextBox codeTextBox;

		private SmsCodeButton smsCodeButton;

		private Button okButton;

		private bool isUnbinding;

		private string newPhone;

		private bool componentInitialized;

		public ChangePhoneDialog()
		{
			InitializeComponent();
			// DialogResult stays null unless Submit succeeds, so callers can tell success apart
			// from closing.
			base.DialogResult = null;
			newPhone = "";
		}

		internal void Configure(IRapidPassiveEngine engine, bool unbinding)
		{
			// A null engine keeps the previous engine and leaves the SMS button unconfigured.
			if (engine != null)
			{
				rapidPassiveEngine = engine;
				smsCodeButton.Configure(engine, SmsCodeType.ChangePhone);
			}
			isUnbinding = unbinding;
			if (isUnbinding)
			{
				base.Title = StringDecryptor.GetStringAt(4336);
				titleText.Text = base.Title;
				phoneTextBox.IsHitTestVisible = false;
				phoneTextBox.IsEnabled = false;
				// In unbinding mode the stored number is shown read-only, so the SMS code goes to
				// that number.
				string phone = AppServices.GetChatContext().GetTalkDirectory().GetSelf().Phone;
				phoneTextBox.Text = phone;
			}
			else
			{
				base.Title = StringDecryptor.GetStringAt(4350);
				titleText.Text = base.Title;
				phoneTextBox.IsHitTestVisible = true;
				phoneTextBox.IsEnabled = true;
				phoneTextBox.Background = null;
				ControlExtensions.FocusEnd(phoneTextBox);
				phoneTextBox.Text = "";
			}
		}

		/// <summary>
		/// The flag turns repeated calls into no-ops. Controls are resolved by name only outside
		/// design mode, so the fields and the ClickStarted hookup are missing in the designer.
		/// </summary>
		protected override void InitializeComponent()
		{
			if (componentInitialized)
			{
				return;
			}
			componentInitialized = true;
			this.Width = 360;
			this.Height = 170;
			this.CommandContext = this;
			base.Background = null;

			Panel framePanel = new Panel
			{
				BorderFill = Color.FromRgb(212, 212, 212)
			};
			framePanel.BorderThickness = new Thickness(1f);
			framePanel.BorderType = BorderType.BorderThickness;
			framePanel.ClipToBounds = true;
			framePanel.Background = StringDecryptor.GetStringAt(3522);
			framePanel.MarginRight = 0f;
			framePanel.Width = StringDecryptor.GetStringAt(3154);
			framePanel.Height = StringDecryptor.GetStringAt(3154);

			Panel titleBar = new Panel
			{
				Height = 30,
				Width = StringDecryptor.GetStringAt(3154),
				Background = StringDecryptor.GetStringAt(3166),
				MarginTop = 0
			};
			titleBar.Children.Add(new TextBlock
			{
				MarginLeft = 6,
				Name = StringDecryptor.GetStringAt(4396),
				PresenterFor = this,
				Foreground = Color.White
			});
			Button closeButton = new Button();
			closeButton.MarginTop = 0;
			closeButton.Name = StringDecryptor.GetStringAt(3184);
			closeButton.PresenterFor = this;
			closeButton.MarginRight = 0;
			closeButton.Classes = StringDecryptor.GetStringAt(3204);
			closeButton.Width = 28;
			closeButton.Height = 28;
			closeButton.ToolTip = StringDecryptor.GetStringAt(3224);
			closeButton.Commands.Add(StringDecryptor.GetStringAt(3232), StringDecryptor.GetStringAt(3256), null);
			closeButton.Commands.Add(StringDecryptor.GetStringAt(3288), StringDecryptor.GetStringAt(3312), null);
			closeButton.Commands.Add(StringDecryptor.GetStringAt(3344), OnCloseButtonMouseDown);
			closeButton.Content = new Picture
			{
				Name = StringDecryptor.GetStringAt(3400),
				PresenterFor = this,
				Width = 20,
				Height = 20,
				Source = StringDecryptor.GetStringAt(3428)
			};
			titleBar.Children.Add(closeButton);
			titleBar.Commands.Add(StringDecryptor.GetStringAt(3344), OnTitleBarMouseDown);
			framePanel.Children.Add(titleBar);

			Panel contentPanel = new Panel
			{
				Width = StringDecryptor.GetStringAt(3154),
				Height = 140,
				MarginBottom = 0
			};
			contentPanel.Children.Add(new TextBlock
			{
				MarginLeft = 20,
				MarginTop = 25,
				Text = StringDecryptor.GetStringAt(4416)
			});
			Border phoneBorder = new Border
			{
				MarginLeft = 78,
				MarginTop = 21,
				Width = 178,
				Height = 26,
				BorderFill = StringDecryptor.GetStringAt(3548)
			};
			phoneBorder.BorderThickness = new Thickness(1f, 1f, 1f, 1f);
			phoneBorder.BorderType = BorderType.BorderThickness;
			contentPanel.Children.Add(phoneBorder);

			PlaceholderTextBox phoneBox = new PlaceholderTextBox
			{
				TopOffset = 3,
				Name = StringDecryptor.GetStringAt(4428),
				PresenterFor = this,
				HScrollBarVisibility = ScrollBarVisibility.Hidden,
				VScrollBarVisibility = ScrollBarVisibility.Hidden,
				WordWarp = false,
				IsAllowPasteImage = false,
				IsInputMethodEnabled = false
			};
			phoneBox.BorderThickness = new Thickness(0f, 0f, 0f, 0f);
			phoneBox.BorderType = BorderType.BorderThickness;
			phoneBox.IsHitTestVisible = false;
			phoneBox.MarginLeft = 79;
			phoneBox.MarginTop = 22;
			phoneBox.Width = 176;
			phoneBox.Height = 24;
			phoneBox.MaxLength = 15;
			phoneBox.Background = StringDecryptor.GetStringAt(3620);
			contentPanel.Children.Add(phoneBox);

			contentPanel.Children.Add(new TextBlock
			{
				MarginLeft = 20,
				MarginTop = 65,
				Text = StringDecryptor.GetStringAt(4448)
			});
			contentPanel.Children.Add(new PlaceholderTextBox
			{
				TopOffset = 3,
				Classes = StringDecryptor.GetStringAt(4460),
				Name = StringDecryptor.GetStringAt(4484),
				PresenterFor = this,
				MarginLeft = 79,
				MarginTop = 60,
				Width = 178,
				Height = 26,
				MaxLength = 6,
				BorderThickness = StringDecryptor.GetStringAt(4528),
				BorderType = BorderType.BorderThickness,
				Placeholder = StringDecryptor.GetStringAt(4534)
			});

			SmsCodeButton codeButton = new SmsCodeButton
			{
				Classes = StringDecryptor.GetStringAt(3744),
				Name = StringDecryptor.GetStringAt(4550),
				PresenterFor = this,
				MarginLeft = 271,
				MarginTop = 60,
				Width = 84,
				Height = 24,
				BorderFill = StringDecryptor.GetStringAt(4230)
			};
			codeButton.BorderThickness = new Thickness(1f, 1f, 1f, 1f);
			codeButton.BorderType = BorderType.BorderThickness;
			codeButton.Content = StringDecryptor.GetStringAt(4580);
			codeButton.Background = StringDecryptor.GetStringAt(3522);
			contentPanel.Children.Add(codeButton);

			Button cancelButton = new Button();
			cancelButton.Classes = StringDecryptor.GetStringAt(3744);
			cancelButton.MarginLeft = 192;
			cancelButton.MarginBottom = 10;
			cancelButton.Width = 64;
			cancelButton.Height = 24;
			cancelButton.BorderFill = StringDecryptor.GetStringAt(4230);
			cancelButton.BorderThickness = new Thickness(1f, 1f, 1f, 1f);
			cancelButton.BorderType = BorderType.BorderThickness;
			cancelButton.Content = StringDecryptor.GetStringAt(1718);
			cancelButton.Background = StringDecryptor.GetStringAt(3522);
			cancelButton.Commands.Add(StringDecryptor.GetStringAt(3772), OnCancelClick);
			contentPanel.Children.Add(cancelButton);

			Button confirmButton = new Button();
			confirmButton.Classes = StringDecryptor.GetStringAt(4594);
			confirmButton.Name = StringDecryptor.GetStringAt(4618);
			confirmButton.PresenterFor = this;
			confirmButton.MarginLeft = 271;
			confirmButton.MarginBottom = 10;
			confirmButton.Width = 64;
			confirmButton.Height = 24;
			confirmButton.BorderFill = StringDecryptor.GetStringAt(4230);
			confirmButton.BorderThickness = new Thickness(1f, 1f, 1f, 1f);
			confirmButton.BorderType = BorderType.BorderThickness;
			confirmButton.Content = StringDecryptor.GetStringAt(3786);
			confirmButton.Background = StringDecryptor.GetStringAt(3522);
			confirmButton.Commands.Add(StringDecryptor.GetStringAt(3772), OnOkClick);
			contentPanel.Children.Add(confirmButton);

			framePanel.Children.Add(contentPanel);
			this.Children.Add(framePanel);

			base.LoadStyleFile(string.Format(StringDecryptor.GetStringAt(4634), StringDecryptor.GetStringAt(3834)), false);
			if (!base.DesignMode)
			{
				titleText = base.FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(4396));
				phoneTextBox = base.FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(4428));
				codeTextBox = base.FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(4484));
				smsCodeButton = base.FindPresenterByName<SmsCodeButton>(StringDecryptor.GetStringAt(4550));
				closeIcon = base.FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
				smsCodeButton.ClickStarted += OnSmsCodeClickStarted;
				okButton = base.FindPresenterByName<Button>(StringDecryptor.GetStringAt(4618));
			}
		}

		private void btn_close_Click()
		{
			base.Close();
		}

		public void TopButtonEnter()
		{
			closeIcon.Source = StringDecryptor.GetStringAt(3886);
		}

		public void TopButtonLeave()
		{
			closeIcon.Source = StringDecryptor.GetStringAt(3428);
		}

		private void OnSmsCodeClickStarted()
		{
			string text = phoneTextBox.Text.Trim();
			smsCodeButton.PhoneNumber = text;
			// The password is a looked-up prefix joined to the trimmed number.
			smsCodeButton.Password = StringDecryptor.GetStringAt(4728) + text;
		}

		private void Submit()
		{
			try
			{
				string code = codeTextBox.Text.Trim();
				if (isUnbinding)
				{
					// The finally block re-enables the button, even after a validation return.
					okButton.IsEnabled = false;
					if (string.IsNullOrEmpty(code))
					{
						Notifier.ShowMessage(StringDecryptor.GetStringAt(4776));
						ControlExtensions.FocusEnd(codeTextBox);
						return;
					}
				}
				else
				{
					okButton.IsEnabled = false;
					newPhone = phoneTextBox.Text.Trim();
					if (string.IsNullOrEmpty(newPhone))
					{
						Notifier.ShowMessage(StringDecryptor.GetStringAt(4796));
						return;
					}
					if (!UiResources.IsPhoneNumber(newPhone))
					{
						Notifier.ShowMessage(StringDecryptor.GetStringAt(4816));
						phoneTextBox.ScrollToEnd();
						ControlExtensions.FocusEnd(phoneTextBox);
						return;
					}
				}
				// newPhone is never assigned in unbinding mode, so it keeps its earlier value
				// (empty by default). On success that value is what gets stored.
				ChangePhoneResult changePhoneResult = AccountServices.ApiClient.GetInstance().ChangePhone(newPhone, code);
				if (changePhoneResult == ChangePhoneResult.Succeed)
				{
					base.DialogResult = newPhone;
					AppServices.GetChatContext().GetTalkDirectory().GetSelf().Phone = newPhone;
				}
				UiResources.ShowMessage(EnumDescription.GetFieldText(changePhoneResult), StringDecryptor.GetStringAt(1522));
				// The dialog closes after any API result. Only an exception keeps it open.
				base.Close();
			}
			catch (Exception ex)
			{
				Notifier.ShowMessage(ex.Message);
			}
			finally
			{
				okButton.IsEnabled = true;
			}
		}

		private void Cancel()
		{
			base.Close();
		}

		private void OnCloseButtonMouseDown(CpfObject sender, object args)
		{
			btn_close_Click();
		}

		private void OnTitleBarMouseDown(CpfObject sender, object args)
		{
			base.DragMove();
		}

		private void OnCancelClick(CpfObject sender, object args)
		{
			Cancel();
		}

		private void OnOkClick(CpfObject sender, object args)
		{
			Submit();
		}
	}
}
