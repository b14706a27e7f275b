/*
 * Builds a fixed-size registration dialog on the CPF UI library, with its own title bar and fields
 * for user id, name, password and confirmation, and sends a registration request to a server when
 * the user confirms. Register checks the fields in a fixed order, calls Initialize on the engine
 * returned by Client2.AppServices.GetRapidPassiveEngine() with two values from the application
 * settings (the second parsed as an integer), and reads the reply from the result's FailureCause
 * string. On success it puts a CydebexUser carrying the id returned by the server into
 * DialogResult and closes; Cancel closes with a null result. A separate verification-code path
 * checks a phone entry, sends a request and drives a once-per-second countdown on the send button.
 */
using CPF;
using CPF.Controls;
using CPF.Input;
using System;
using System.Configuration;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Timers;
using EvteMex;
using ESBasic.Loggers;
using Resources;

namespace RegistrationUi
{
	/// <summary>
	/// Callers read DialogResult after the window closes: a CydebexUser means registration
	/// succeeded, and null means the user cancelled.
	/// </summary>
	class LoginWindow : BaseWindows.FocusingWindow
	{
		private Button sendCodeButton;
		private TextBox userIdBox;
		private TextBox nameBox;
		private TextBox passwordBox;
		private TextBox confirmPasswordBox;
		private TextBox phoneBox;
		/// <summary>
		/// Created in InitializeTimer with a 1000 ms interval; its Elapsed handler drives the
		/// countdown on the send-code button.
		/// </summary>
		private Timer countdownTimer;
		private int counter;
		private string caption;
		private bool flag;
		/// <summary>
		/// Set true once a phone entry passes both checks in SendVerificationCode. It is cleared
		/// only there, when the send button again shows its idle caption.
		/// </summary>
		private bool codeSent;
		/// <summary>
		/// Starts at 90 in the constructor, drops by one per timer tick, and is set back to 90 when
		/// the countdown ends.
		/// </summary>
		private int secondsLeft;

		#region ====窗体控件初始化=================
		/// <summary>
		/// Named controls can only be looked up after the tree is added and the style file loaded,
		/// so FindPresenterByName and the event wiring come last. In design mode no lookups or
		/// timer are made, so those fields stay null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void InitializeComponent()
		{
			this.Title = StringDecryptor.GetStringAt(21590);
			this.Width = 350;
			this.Height = 240;
			this.Background = null;
			this.CommandContext = this;

			this.Children.Add(new Panel()
			{
				BorderFill = CPF.Drawing.Color.FromRgb(212, 212, 212),
				BorderThickness = 1,
				BorderType = BorderType.BorderThickness,
				ClipToBounds = true,
				Background = CPF.Drawing.Color.White,
				Width = StringDecryptor.GetStringAt(3154),
				Height = StringDecryptor.GetStringAt(3154),
				Children =
				{
					new Panel()
					{
						Height=30,
						Width= StringDecryptor.GetStringAt(3154),
						Background= StringDecryptor.GetStringAt(3166),MarginTop=0,
						Children=
						{
							new TextBlock()
							{
								Text = StringDecryptor.GetStringAt(21590),
								MarginLeft=6,
								Foreground=CPF.Drawing.Color.White
							},
							new Button()
							{
								MarginTop = 0,
								Name = StringDecryptor.GetStringAt(3184),
								PresenterFor = this,
								MarginRight = 0,
								Classes = StringDecryptor.GetStringAt(3204),
								Width = 28,
								Height = 28,
								ToolTip = StringDecryptor.GetStringAt(3224),
								IsAntiAlias = true,
								Commands =
								{
									{StringDecryptor.GetStringAt(3232),StringDecryptor.GetStringAt(3256)},
									{StringDecryptor.GetStringAt(3288),StringDecryptor.GetStringAt(3312) },
									{ StringDecryptor.GetStringAt(3344), StringDecryptor.GetStringAt(3366) }
								},
								Content=new Picture()
								{
									Name= StringDecryptor.GetStringAt(3400),
									PresenterFor = this,
									Width = 20,
									Height = 20,
									Source= StringDecryptor.GetStringAt(3428)
								},
							},
						},
						Commands =
						{
							{StringDecryptor.GetStringAt(3344),DragWindow }
						}
					},
					new Panel()
					{
						Width = StringDecryptor.GetStringAt(3154),
						Height = 210,
						MarginBottom = 0,
						Children =
						{
							new Border()
							{
								MarginLeft=153.5f,MarginTop=25f,
								Width=106,Height=106,
								Visibility=Visibility.Collapsed,
								BorderFill=StringDecryptor.GetStringAt(7364)
							},
							new Picture()
							{
								 Visibility=Visibility.Collapsed,
								 Name = StringDecryptor.GetStringAt(21598),
								 PresenterFor = this,
								 MarginLeft=160,
								 MarginTop=28,
								 Width=80,
								 Height=80,
								 Stretch=Stretch.Fill,
								 Source= StringDecryptor.GetStringAt(14076),
								 Cursor=Cursors.Hand,
								 Commands =
								 {
									 {StringDecryptor.GetStringAt(3344), Picture_Click }
								 }
							},
							new TextBlock()
							{
								MarginLeft=45,
								MarginTop=20,
								Text= StringDecryptor.GetStringAt(21618),
							},
							new TextBox()
							{
								Classes= StringDecryptor.GetStringAt(21630),
								Name = StringDecryptor.GetStringAt(21660),
								PresenterFor = this,
								MarginLeft=87,
								MarginTop=15,
								MaxLength=19,
								Width=200,
								Height=26
							},
							new TextBlock()
							{
								MarginLeft=45,
								MarginTop=60,
								Text= StringDecryptor.GetStringAt(21674),
							},
							new TextBox()
							{
								Classes= StringDecryptor.GetStringAt(21630),
								Name = StringDecryptor.GetStringAt(21686),
								PresenterFor = this,
								MarginLeft=87,
								MarginTop=55,
								MaxLength=10,
								Width=200,
								Height=26
							},
							new TextBlock()
							{
								MarginLeft=45,
								MarginTop=100,
								Text= StringDecryptor.GetStringAt(21704),
							},
							new TextBox()
							{
								Classes= StringDecryptor.GetStringAt(21630),
								Name = StringDecryptor.GetStringAt(21716),
								PresenterFor = this,
								IsInputMethodEnabled=false,
								PasswordChar='*',
								MaxLength=20,
								MarginLeft=87,
								MarginTop=95,
								Width=200,
								Height=26
							},
							new TextBlock()
							{
								MarginLeft=21,
								MarginTop=140,
								Text= StringDecryptor.GetStringAt(21734),
							},
							new TextBox()
							{
								Name = StringDecryptor.GetStringAt(21750),
								PresenterFor = this,
								IsInputMethodEnabled=false,
								PasswordChar='*',
								MaxLength=20,
								MarginLeft=87,
								MarginTop=135,
								Classes= StringDecryptor.GetStringAt(21630),
								Width=200,
								Height=26
							},
							new TextBlock()
							{
								Visibility=Visibility.Collapsed,
								MarginLeft=45,
								MarginTop=346,
								Text= StringDecryptor.GetStringAt(21768),
							},
							new TextBox()
							{
								Visibility=Visibility.Collapsed,
								Name = StringDecryptor.GetStringAt(21780),
								PresenterFor = this,
								MarginLeft=87,
								MarginTop=341,
								Classes= StringDecryptor.GetStringAt(21630),
								MaxLength=30,
								Width=300,
								Height=26
							},
							new TextBlock()
							{
								Visibility=Visibility.Collapsed,
								MarginLeft=22,
								MarginTop=388,
								Text= StringDecryptor.GetStringAt(21808),
							},
							new TextBox()
							{
								Visibility=Visibility.Collapsed,
								Name = StringDecryptor.GetStringAt(21824),
								PresenterFor = this,
								MarginLeft=87,
								MarginTop=383,
								MaxLength=15,
								Classes= StringDecryptor.GetStringAt(21630),
								Width=200,
								Height=26
							},
							new TextBlock()
							{
								Visibility=Visibility.Collapsed,
								MarginLeft=33,
								MarginTop=429,
								Text= StringDecryptor.GetStringAt(21844),
							},
							new TextBox()
							{
								Visibility=Visibility.Collapsed,
								Name = StringDecryptor.GetStringAt(21858),
								PresenterFor = this,
								MarginLeft=87,
								MarginTop=424,
								Classes= StringDecryptor.GetStringAt(21630),
								Width=200,
								Height=26
							},

							new Button()
							{
								Visibility=Visibility.Collapsed,
								Name = StringDecryptor.GetStringAt(21882),
								PresenterFor = this,
								Foreground=StringDecryptor.GetStringAt(21906),
								MarginLeft=307,
								MarginTop=383,
								Width=80,
								Height=26,
								Classes= StringDecryptor.GetStringAt(3744),
								Content= StringDecryptor.GetStringAt(4580),
								Commands =
								{
									{ StringDecryptor.GetStringAt(3344), SendCodeButton_Click }
								}
							},
							//下面按钮
							new Button()
							{
								Classes= StringDecryptor.GetStringAt(3744),
								Foreground=StringDecryptor.GetStringAt(21906),
								MarginRight=100,
								MarginBottom=11,
								Width=60,
								Height=26,
								BorderThickness= StringDecryptor.GetStringAt(20780),
								BorderFill= StringDecryptor.GetStringAt(7364),
								Content= StringDecryptor.GetStringAt(1718),
								Commands =
								{
									{ StringDecryptor.GetStringAt(3344), CancelButton_Click },
								}
							},
							new Button()
							{
								Classes= StringDecryptor.GetStringAt(3744),
								Foreground=StringDecryptor.GetStringAt(21906),
								MarginRight=20,
								MarginBottom=11,
								Width=60,
								Height=26,
								BorderThickness=StringDecryptor.GetStringAt(20780),
								BorderFill=StringDecryptor.GetStringAt(7364),
								Content= StringDecryptor.GetStringAt(3786),
								Commands =
								{
									{ StringDecryptor.GetStringAt(3344), RegisterButton_Click }
								}
							},
						}
					}
				}
			});

			LoadStyleFile(String.Format(StringDecryptor.GetStringAt(3794), StringDecryptor.GetStringAt(3834)), false);

			if (!this.DesignMode)
			{
				this.closeIcon = this.FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
				this.userIdBox = this.FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(21660));
				this.userIdBox.TextInput += new EventHandler<TextInputEventArgs>(FilterTextInput);
				this.userIdBox.KeyDown += new EventHandler<KeyEventArgs>(UserIdBox_KeyDown);
				this.nameBox = this.FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(21686));
				this.passwordBox = this.FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(21716));
				this.confirmPasswordBox = this.FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(21750));
				this.passwordBox.TextInput += new EventHandler<TextInputEventArgs>(FilterTextInput);
				this.confirmPasswordBox.TextInput += new EventHandler<TextInputEventArgs>(FilterTextInput);
				InitializeTimer();
			}
		}

		/// <summary>
		/// Marking Space as handled keeps spaces out of the user id box, on top of the pattern
		/// filter in FilterTextInput.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void UserIdBox_KeyDown(object e, KeyEventArgs g)
		{
			if (g.Key == Keys.Space)
			{
				g.Handled = true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void btn_close_Click()
		{
			this.Close();
		}

		/// <summary>
		/// Hover-in image for the close button. It depends on closeIcon, which is set in
		/// InitializeComponent.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void TopButtonEnter()
		{
			this.closeIcon.Source = StringDecryptor.GetStringAt(3886);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void TopButtonLeave()
		{
			this.closeIcon.Source = StringDecryptor.GetStringAt(3428);
		}
		/// <summary>
		/// Shared by the user id, password and confirm boxes. Any typed text that matches the
		/// stored pattern is dropped before it reaches the box.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void FilterTextInput(object e, TextInputEventArgs g)
		{
			string inputStr = StringDecryptor.GetStringAt(4688);
			if (Regex.Match(g.Text, inputStr).Success)
			{
				g.Handled = true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void InitializeTimer()
		{
			this.countdownTimer = new Timer(1000);
			this.countdownTimer.Elapsed += new ElapsedEventHandler(CountdownTimer_Elapsed);
		}
		#endregion
		[MethodImpl(MethodImplOptions.NoInlining)]
		void PictureClicked()
		{
		}
		/// <summary>
		/// Has two modes that depend on codeSent. When false, it checks the phone text for empty
		/// and for the pattern, then sends a request and starts the countdown only if the reply
		/// exactly equals the name of RegisterResult.Succeed. When true, it clears codeSent so a
		/// later click can send again. Any exception is shown in a message box.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void SendVerificationCode()
		{
			try
			{
				if (!this.codeSent)
				{
					string strUserID = phoneBox.Text;
					if (string.IsNullOrEmpty(strUserID))
					{
						Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(21944));
						return;
					}
					Regex regex = new Regex(StringDecryptor.GetStringAt(21966));
					if (!regex.IsMatch(strUserID))
					{
						Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(21994));
						return;
					}
					// Set before the request goes out, so a second click during the call takes the
					// else branch and does not send again.
					this.codeSent = true;
					string loginMsg = StringDecryptor.GetStringAt(22014) + strUserID;
					var request = Client2.AppServices.GetRapidPassiveEngine().Initialize(strUserID, loginMsg, ConfigurationManager.AppSettings[StringDecryptor.GetStringAt(14474)], int.Parse(ConfigurationManager.AppSettings[StringDecryptor.GetStringAt(14494)]), null);
					if (request.FailureCause == TalkBase.RegisterResult.Succeed.ToString())
					{
						StartCountdown();
					}
					else
					{
						Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22042));
						return;
					}
				}
				else
				{
					if (sendCodeButton.Content.ToString() == StringDecryptor.GetStringAt(4580))
						this.codeSent = false;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		void StartCountdown()
		{
			this.phoneBox.IsEnabled = false;
			this.sendCodeButton.IsEnabled = false;
			countdownTimer.Start();
		}
		/// <summary>
		/// Trace from 90: ticks show 90, 89 … 1 while secondsLeft counts down to 0. The next tick
		/// stops the timer, restores the caption, re-enables both controls and resets the count to
		/// 90.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void CountdownTimer_Elapsed(object e, EventArgs g)
		{
			if (this.secondsLeft <= 0)
			{
				this.countdownTimer.Stop();
				this.secondsLeft = 90;
				this.sendCodeButton.Content = StringDecryptor.GetStringAt(4580);
				this.sendCodeButton.IsEnabled = true;
				this.phoneBox.IsEnabled = true;
			}
			else
			{
				sendCodeButton.Content = string.Format(StringDecryptor.GetStringAt(22074), secondsLeft);
				secondsLeft--;
			}
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, each with a message and focus on a
		/// box: id present, id matches the pattern, id at most 19 chars, name present, password
		/// present, passwords match, password length from 6 to 20.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void Register()
		{
			string strUID = userIdBox.Text.Trim();
			if (string.IsNullOrEmpty(strUID))
			{
				Imaging.ControlExtensions.FocusEnd(userIdBox);
				Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(3982));
				return;
			}
			string regexStr = StringDecryptor.GetStringAt(22090);
			if (!Regex.IsMatch(strUID, regexStr))
			{
				Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22116));
				userIdBox.ScrollToEnd();
				Imaging.ControlExtensions.FocusEnd(userIdBox);
				return;
			}
			if (strUID.Length > 19)
			{
				Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22144));
				passwordBox.ScrollToEnd();
				Imaging.ControlExtensions.FocusEnd(passwordBox);
				return;
			}

			string strName = nameBox.Text;
			if (string.IsNullOrEmpty(strName))
			{
				Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22172));
				nameBox.ScrollToEnd();
				Imaging.ControlExtensions.FocusEnd(nameBox);
				return;
			}
			string strPass = passwordBox.Text;
			if (string.IsNullOrEmpty(strPass))
			{
				Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22190));
				passwordBox.ScrollToEnd();
				Imaging.ControlExtensions.FocusEnd(passwordBox);
				return;
			}

			if (strPass != confirmPasswordBox.Text)
			{
				Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22208));
				passwordBox.ScrollToEnd();
				Imaging.ControlExtensions.FocusEnd(passwordBox);
				return;
			}
			if (strPass.Length < 6)
			{
				Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22234));
				passwordBox.ScrollToEnd();
				Imaging.ControlExtensions.FocusEnd(passwordBox);
				return;
			}
			if (strPass.Length > 20)
			{
				Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22260));
				passwordBox.ScrollToEnd();
				Imaging.ControlExtensions.FocusEnd(passwordBox);
				return;
			}

			try
			{
				// Only the id, password and name come from the form; the other arguments are empty
				// strings and 0.
				CydebexUser user = new CydebexUser(strUID, strPass, strName, "", "", "", 0, "");
				string loginMsg = StringDecryptor.GetStringAt(22288) + string.Format(StringDecryptor.GetStringAt(22304), user.UserID, user.Name, user.PasswordMD5);
				// The login message built above carries the user's UserID, Name and PasswordMD5.
				// It is sent under a fixed id rather than the user's own.
				var result = Client2.AppServices.GetRapidPassiveEngine().Initialize(StringDecryptor.GetStringAt(22330), loginMsg, ConfigurationManager.AppSettings[StringDecryptor.GetStringAt(14474)], int.Parse(ConfigurationManager.AppSettings[StringDecryptor.GetStringAt(14494)]), null);
				// Used only for logging; the branches below decide the outcome.
				bool success = result.FailureCause == null;
				Assets.AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(22346) + success.ToString()); Assets.AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(22372));
				string failureCause = result.FailureCause;
				// Five known failure strings each map to their own message and end the attempt.
				if (failureCause == StringDecryptor.GetStringAt(22394))
				{
					Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22514));
					return;
				}
				if (failureCause == StringDecryptor.GetStringAt(22412))
				{
					Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22536));
					return;
				}
				if (failureCause == StringDecryptor.GetStringAt(22440))
				{
					Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22558));
					return;
				}
				if (failureCause == StringDecryptor.GetStringAt(22472))
				{
					Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22584));
					return;
				}
				if (failureCause == StringDecryptor.GetStringAt(22500))
				{
					Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22600));
					return;
				}
				Assets.AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(22618));
				// Success is reported as the Succeed name followed by the new id. For example,
				// "Succeed10023" gives a UserID of "10023". Any other reply is shown to the user
				// as is.
				if (result.FailureCause.StartsWith(TalkBase.RegisterResult.Succeed.ToString()))
				{
					Assets.AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(22644)); user.UserID = result.FailureCause.Substring(TalkBase.RegisterResult.Succeed.ToString().Length); Assets.AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(22670));
				}
				else
				{
					Assets.AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(22696)); Dialogs3.Notifier.ShowMessage(result.FailureCause); Assets.AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(22722));
					return;
				}
				// DialogResult must be set before Close so the caller sees the registered user.
				this.DialogResult = user;
				this.Close();
				Assets.AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(22748));
			}
			catch (Exception ex)
			{
				// Shows the exception text and logs it at Standard level; the window stays open
				// for another try.
				Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(22770) + ex.Message);
				Assets.AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(22784), ErrorLevel.Standard);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		void Cancel()
		{
			this.DialogResult = null;
			this.Close();
		}

		/// <summary>
		/// secondsLeft starts at 90, the length of the first countdown.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LoginWindow()
		{
			this.counter = 0;
			this.caption = StringDecryptor.GetStringAt(22834);
			this.flag = false;
			this.secondsLeft = 90;
		}

		/// <summary>
		/// Bound to the title-bar panel's command so that dragging it moves the window.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void DragWindow(CPF.CpfObject e, object g) => base.DragMove();

		[MethodImpl(MethodImplOptions.NoInlining)]
		void Picture_Click(CPF.CpfObject e, object g)
		{
			PictureClicked();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void SendCodeButton_Click(CPF.CpfObject e, object g) => SendVerificationCode();

		[MethodImpl(MethodImplOptions.NoInlining)]
		void CancelButton_Click(CPF.CpfObject e, object g) => Cancel();

		[MethodImpl(MethodImplOptions.NoInlining)]
		void RegisterButton_Click(CPF.CpfObject e, object g) => Register();

		public Picture closeIcon;
	}
}
