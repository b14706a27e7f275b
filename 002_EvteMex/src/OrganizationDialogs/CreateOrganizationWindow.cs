/*
 * Creates a child organization under a parent contact in a small fixed-size dialog.
 * InitializeComponent builds a draggable title bar and a form that shows the parent's display name
 * read-only and an editable name box; InitializePresenters then resolves the close icon and name
 * box by name. The OK button goes through OkButton_Click to CreateOrganization, which validates
 * the name, builds an id, adds the organization to the chat session and refreshes the owning view.
 */
using System;
using System.Runtime.CompilerServices;
using CPF.Controls;
using CPF;
using CPF.Drawing;
using ESBasic.Loggers;
using EvteMex;
using Utilities;
using App.OrganizationModels;
using EvteMex.Organization;
using Resources;
using Assets;
using Controls;
using Dialogs3;
using Client2;

namespace OrganizationDialogs
{
	class CreateOrganizationWindow : Window
	{
		Picture closeIcon;
		private ContactModel parentContact;
		TextBox nameTextBox;
		private OrganizationView organizationView;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal CreateOrganizationWindow(OrganizationView _maindlg, ContactModel parent)
		{
			organizationView = _maindlg;
			this.parentContact = parent;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void InitializeComponent()
		{

			this.Width = 321;
			this.Height = 164;
			Title = StringDecryptor.GetStringAt(41630);
			CommandContext = this;
			BorderFill = Color.FromRgb(218, 218, 218);
			BorderThickness = new Thickness(1, 1, 1, 1);
			BorderType = BorderType.BorderThickness;
			
			
			Children.Add(new Panel
			{
				ClipToBounds = true,
				Size = SizeField.Fill,
				Background = Color.White,
				Children =
				{
					new Panel
					{
						Height=30,
						MarginTop=0,
						Width = StringDecryptor.GetStringAt(3154),
						Background = StringDecryptor.GetStringAt(3166),
						Children=
						{
							new TextBlock
							{
								MarginLeft = 6,
								Text = StringDecryptor.GetStringAt(41630),
								Foreground =Color.White
							},
							new Button
							{
								Width=28,
								Height=28,
								MarginTop=0,
								MarginRight=0,
								ToolTip = StringDecryptor.GetStringAt(3224),
								Name = StringDecryptor.GetStringAt(3184),
								PresenterFor = this,
								Classes = StringDecryptor.GetStringAt(3204),
								Commands =
								{
									{StringDecryptor.GetStringAt(3232),StringDecryptor.GetStringAt(3256)},
									{StringDecryptor.GetStringAt(3288),StringDecryptor.GetStringAt(3312)},
									{StringDecryptor.GetStringAt(3344), StringDecryptor.GetStringAt(46886)}
								},
								Content = new Picture
								{
									Width=20,
									Height=20,
									PresenterFor = this,
									Name = StringDecryptor.GetStringAt(3400),
									Source = StringDecryptor.GetStringAt(3428)
								}
							}
						},
						Commands =
						{
							{StringDecryptor.GetStringAt(3344),TitleBar_MouseDown}
						}
					},
					new Panel
					{
						Width=StringDecryptor.GetStringAt(3154),
						Height=134,
						MarginBottom=0,
						Background = StringDecryptor.GetStringAt(3522),
						Children=
						{
							new TextBlock
							{
								MarginLeft = 22,
								MarginTop = 24,
								Text = StringDecryptor.GetStringAt(46920)
							},
							new Border
							{
								MarginLeft = 88,
								MarginTop = 18,
								Width = 208,
								Height = 26,
								BorderFill = StringDecryptor.GetStringAt(3548),
								BorderThickness = new Thickness(1, 1, 1, 1),
								BorderType = BorderType.BorderThickness
							},
							new PlaceholderTextBox
							{
								TopOffset=3,
								Name = StringDecryptor.GetStringAt(46934),
								PresenterFor = this,
								Classes = StringDecryptor.GetStringAt(5036),
								Text = parentContact.DisplayName,
								IsEnabled=false,
								MarginLeft = 94,
								MarginTop = 20,
								Width = 195,
								Height = 22,
								Background = StringDecryptor.GetStringAt(3522),
								BorderFill = null
							},
							new TextBlock
							{
								MarginLeft = 22,
								MarginTop = 60,
								Text = StringDecryptor.GetStringAt(46970)
							},
							new Border
							{
								MarginLeft = 88,
								MarginTop = 55,
								Width = 208,
								Height = 26,
								BorderFill = StringDecryptor.GetStringAt(3548),
								BorderThickness = new Thickness(1, 1, 1, 1),
								BorderType = BorderType.BorderThickness
							},
							new PlaceholderTextBox
							{
								Classes = StringDecryptor.GetStringAt(5036),
								Name = StringDecryptor.GetStringAt(46984),
								PresenterFor = this,
								MarginLeft = 94,
								MarginTop = 58,
								Width = 195,
								Height = 22,
								Background = StringDecryptor.GetStringAt(3522),
								BorderFill = null
							},
							new Button
							{
								Classes =StringDecryptor.GetStringAt(3744),
								MarginLeft = 154,
								MarginBottom = 10,
								Width=64,
								Height=26,
								BorderFill = StringDecryptor.GetStringAt(4230),
								BorderThickness = new Thickness(1, 1, 1, 1),
								BorderType = BorderType.BorderThickness,
								Content=StringDecryptor.GetStringAt(1718),
								Background = StringDecryptor.GetStringAt(3522),
								Commands=
								{
									{StringDecryptor.GetStringAt(3344),StringDecryptor.GetStringAt(47008)}
								}
							},
							new Button
							{
								Classes =StringDecryptor.GetStringAt(3744),
								MarginLeft = 232,
								MarginBottom = 10,
								Width=64,
								Height=26,
								BorderFill = StringDecryptor.GetStringAt(4230),
								BorderThickness = new Thickness(1, 1, 1, 1),
								BorderType = BorderType.BorderThickness,
								Content=StringDecryptor.GetStringAt(3786),
								Background = StringDecryptor.GetStringAt(3522),
								Commands=
								{
									{StringDecryptor.GetStringAt(3344),OkButton_Click}
								}
							}
						}
					}
				}
			});
			LoadStyleFile(StringDecryptor.GetStringAt(47022));
			if (!base.DesignMode)
			{
				InitializePresenters();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializePresenters()
		{
			// These lookups run only outside design mode, so both fields stay null in the
			// designer.
			closeIcon = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
			nameTextBox = FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(46984));
			Icon = AvatarCache.GetStatusIconSheet();
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Btn_close_Click()
		{
			Close();
			return;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TopButtonEnter()
		{
			closeIcon.Source = StringDecryptor.GetStringAt(3886);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TopButtonLeave()
		{
			closeIcon.Source = StringDecryptor.GetStringAt(3428);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CreateOrganization(object sender, CPF.Input.MouseEventArgs e)
		{
			Button btn_ok = (Button)sender;

			try
			{
				btn_ok.Cursor = Cursors.Wait;

				// Only null or empty is rejected; a name of spaces passes.
				if (string.IsNullOrEmpty(nameTextBox.Text))
				{
					Notifier.ShowMessage(StringDecryptor.GetStringAt(47108));
					return;
				}

				// Duplicate names are checked only among children of this parent.
				if (UiResources.HasChildOrganization(parentContact.ID, nameTextBox.Text))
				{
					Notifier.ShowMessage(StringDecryptor.GetStringAt(41520));
					return;
				}


				// The id suffix is built from the current hour, minute and second, each formatted
				// the same way.
				string digit = string.Format(StringDecryptor.GetStringAt(41538), StringDecryptor.GetStringAt(730), DateTime.Now.Hour.ToString(StringDecryptor.GetStringAt(5468)), DateTime.Now.Minute.ToString(StringDecryptor.GetStringAt(5468)), DateTime.Now.Second.ToString(StringDecryptor.GetStringAt(5468)));


				// The new id is the parent's full path, a dot, then the suffix.
				CydebexOrganization tempOrg = new CydebexOrganization(parentContact.GetOrgFullPath() + '.' + digit, nameTextBox.Text);

				AppServices.GetChatContext().Session().AddOrgItem2(tempOrg);

				UiResources.ShowMessage(StringDecryptor.GetStringAt(47130), StringDecryptor.GetStringAt(1522));
				// The view is reloaded before expanding so the new item shows.
				organizationView.LoadOrganizations();


				organizationView.ExpandAllOrgItems();

				return;
			}
			catch (Exception ex)
			{
				AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(47146), ErrorLevel.Standard);
				UiResources.ShowMessage(ex.Message, StringDecryptor.GetStringAt(1522));
			}
			finally
			{
				// Because this is in finally, the dialog closes after every attempt, including the
				// early validation returns.
				btn_ok.Cursor = Cursors.Arrow;
				this.Close();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TitleBar_MouseDown(CPF.CpfObject sender, object arg)
		{
			DragMove();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OkButton_Click(CPF.CpfObject sender, object arg)
		{
			// The cast throws if the command argument is not MouseEventArgs.
			CreateOrganization(sender, (CPF.Input.MouseEventArgs)arg);
		}
	}
}
