/*
 * Shows a small dialog for editing a group's name and announcement. The constructor loads the
 * group by id and keeps the list view it was given. InitializeComponent fills both text boxes from
 * that group, then looks up the boxes and the close picture by name. Save sends the trimmed values
 * through the chat session, closes the window and reloads the list; close and cancel end with a
 * false dialog result.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using System.Runtime.CompilerServices;

namespace GroupDialogs
{
    internal class GroupEditDialog:BaseWindows.FocusingWindow
    {
		public GroupEditDialog(string groupId,GroupViews.GroupListView groupListView)
		{
		EvteMex.CydebexGroup foundGroup;foundGroup=Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(groupId,false);
		this.group=foundGroup;this.groupListView=groupListView;
		}
		#region Control Define 

protected override void InitializeComponent()
{ 
 this.CommandContext=this;
this.Title = Resources.StringDecryptor.GetStringAt(6612);
this.Width = 321F;
this.Height = 174F;
this.Background = CPF.Drawing.Color.Transparent;
{UIElementCollection rootChildren=base.Children;
{Panel mainPanel=new Panel();mainPanel.BorderThickness = new Thickness(1F);mainPanel.BorderType = BorderType.BorderThickness;mainPanel.BorderFill = CPF.Drawing.Color.FromRgb(((byte)(212)),((byte)(212)),((byte)(212)));mainPanel.ClipToBounds = true;mainPanel.Background = CPF.Drawing.Color.FromRgb(((byte)(212)),((byte)(212)),((byte)(212)));mainPanel.Size = CPF.SizeField.Fill;{UIElementCollection mainChildren=mainPanel.Children;
{Panel titlePanel=new Panel();
titlePanel.Height = 30F;
titlePanel.Width = Resources.StringDecryptor.GetStringAt(3154);
titlePanel.Background = Resources.StringDecryptor.GetStringAt(3166);
titlePanel.MarginTop = 0F;
titlePanel.Children.Add(new TextBlock(){Text = Resources.StringDecryptor.GetStringAt(6612),
MarginLeft = 6F
,Foreground = CPF.Drawing.Color.White});
{UIElementCollection titleChildren=titlePanel.Children;
{Button closeButton=new Button();
closeButton.MarginTop = 0F;
closeButton.Name = Resources.StringDecryptor.GetStringAt(3184);
closeButton.PresenterFor = this;
closeButton.MarginRight = 0F;
closeButton.Classes = Resources.StringDecryptor.GetStringAt(3204);
closeButton.Width = 28F;
closeButton.Height = 28F;
closeButton.ToolTip = Resources.StringDecryptor.GetStringAt(3224);
closeButton.Commands.Add(Resources.StringDecryptor.GetStringAt(3232),Resources.StringDecryptor.GetStringAt(3256),null);
closeButton.Commands.Add(Resources.StringDecryptor.GetStringAt(3288),Resources.StringDecryptor.GetStringAt(3312),null);
closeButton.Commands.Add(Resources.StringDecryptor.GetStringAt(3772), CloseButton_Click);
closeButton.Content = new Picture(){Name = Resources.StringDecryptor.GetStringAt(3400),
PresenterFor = this
,Width = 20F
,Height = 20F
,Source = Resources.StringDecryptor.GetStringAt(3428)};titleChildren.Add(closeButton);}
titlePanel.Commands.Add(Resources.StringDecryptor.GetStringAt(3344),TitleBar_MouseDown);}
mainChildren.Add(titlePanel);}
{Panel bodyPanel=new Panel();
bodyPanel.Width = Resources.StringDecryptor.GetStringAt(3154);
bodyPanel.Height = 144F;
bodyPanel.MarginBottom = 0F;
bodyPanel.Background = Resources.StringDecryptor.GetStringAt(3522);
bodyPanel.Children.Add(new TextBlock(){MarginLeft = 22F
,MarginTop = 34F
,Text = Resources.StringDecryptor.GetStringAt(6626)});
{UIElementCollection bodyChildren=bodyPanel.Children;
{TextBox nameBox=new TextBox();
nameBox.Name = Resources.StringDecryptor.GetStringAt(5340);
nameBox.PresenterFor = this;
nameBox.Text = group.Name;
nameBox.MarginLeft = 79F;
nameBox.MarginTop = 30F;
nameBox.Width = 206F;
nameBox.Height = 24F;
nameBox.WordWarp = false;
nameBox.VScrollBarVisibility = ScrollBarVisibility.Hidden;
nameBox.HScrollBarVisibility = ScrollBarVisibility.Hidden;
nameBox.BorderFill = Resources.StringDecryptor.GetStringAt(3548);
nameBox.Background = Resources.StringDecryptor.GetStringAt(3522);
nameBox.BorderThickness = new Thickness(1F,1F,1F,1F);
nameBox.BorderType = BorderType.BorderThickness;bodyChildren.Add(nameBox);}
bodyPanel.Children.Add(new TextBlock(){MarginLeft = 22F
,MarginTop = 75F
,Text = Resources.StringDecryptor.GetStringAt(6638)});
{TextBox announceBox=new TextBox();
announceBox.AcceptsReturn = false;
announceBox.Name = Resources.StringDecryptor.GetStringAt(6650);
announceBox.PresenterFor = this;
announceBox.MarginTop = 71F;
announceBox.BorderFill = Resources.StringDecryptor.GetStringAt(3548);
announceBox.BorderThickness = new Thickness(1F,1F,1F,1F);
announceBox.BorderType = BorderType.BorderThickness;
announceBox.Width = 208F;
announceBox.Height = 28F;
announceBox.MaxLength = 200U;
announceBox.Text = group.Announce;
announceBox.Background = Resources.StringDecryptor.GetStringAt(3522);
announceBox.MarginLeft = 78F;
announceBox.HScrollBarVisibility = ScrollBarVisibility.Hidden;
announceBox.VScrollBarVisibility = ScrollBarVisibility.Hidden;
announceBox.WordWarp = false;bodyChildren.Add(announceBox);}
{Button cancelButton=new Button();
cancelButton.Classes = Resources.StringDecryptor.GetStringAt(3744);
cancelButton.MarginLeft = 154F;
cancelButton.MarginTop = 110F;
cancelButton.Width = 64F;
cancelButton.Height = 26F;
cancelButton.Content = Resources.StringDecryptor.GetStringAt(1718);
cancelButton.Background = Resources.StringDecryptor.GetStringAt(3522);
cancelButton.Commands.Add(Resources.StringDecryptor.GetStringAt(3772), CancelButton_Click);bodyChildren.Add(cancelButton);}
{Button saveButton=new Button();
saveButton.Classes = Resources.StringDecryptor.GetStringAt(3744);
saveButton.MarginLeft = 232F;
saveButton.MarginTop = 110F;
saveButton.Width = 64F;
saveButton.Height = 26F;
saveButton.Content = Resources.StringDecryptor.GetStringAt(3786);
saveButton.Background = Resources.StringDecryptor.GetStringAt(3522);
saveButton.Commands.Add(Resources.StringDecryptor.GetStringAt(3772), SaveButton_Click);bodyChildren.Add(saveButton);}
}
mainChildren.Add(bodyPanel);}
}
rootChildren.Add(mainPanel);}
}
this.LoadStyleFile(string.Format(Resources.StringDecryptor.GetStringAt(4634),Resources.StringDecryptor.GetStringAt(3834)),false);
if(!this.DesignMode)
{
this.groupNameTextBox = this.FindPresenterByName<CPF.Controls.TextBox>(Resources.StringDecryptor.GetStringAt(5340));
this.closePicture = this.FindPresenterByName<CPF.Controls.Picture>(Resources.StringDecryptor.GetStringAt(3400));
this.announceTextBox = this.FindPresenterByName<CPF.Controls.TextBox>(Resources.StringDecryptor.GetStringAt(6650));
this.Icon = Assets.AvatarCache.GetStatusIconSheet();
}}
#endregion

        private CPF.Controls.TextBox groupNameTextBox;
		private CPF.Controls.TextBox announceTextBox;
		private CPF.Controls.Picture closePicture;
		private EvteMex.CydebexGroup group;
		private GroupViews.GroupListView groupListView;
		[MethodImpl(MethodImplOptions.NoInlining)]
        public void TopButtonEnter()
        {
			// Swaps the close picture's source; TopButtonLeave puts back the source set in
			// InitializeComponent.
			closePicture.Source = Resources.StringDecryptor.GetStringAt(3886);
        }
				[MethodImpl(MethodImplOptions.NoInlining)]
        public void TopButtonLeave()
        {
			closePicture.Source = Resources.StringDecryptor.GetStringAt(3428);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CloseDialog()
        {
			base.DialogResult = false;
			base.Close();
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveChanges()
        {
            // Any exception, including one from the session call, is shown as a message; finally
            // resets the cursor even after the early return.
            try
			{this.Cursor=CPF.Cursors.Wait;
				// A name of only whitespace counts as empty, so the dialog stays open with the
				// caret at the end of the box.
				if(string.IsNullOrEmpty(groupNameTextBox.Text.Trim()))
				{
					 Dialogs3.Notifier.ShowMessage(Resources.StringDecryptor.GetStringAt(6678));
					groupNameTextBox.ScrollToEnd();
					Imaging.ControlExtensions.FocusEnd(groupNameTextBox);return;
				}
				Client2.AppServices.GetChatContext().Session().ChangeGroupInfo(group.ID,groupNameTextBox.Text.Trim(),announceTextBox.Text.Trim());
				 Dialogs3.Notifier.ShowMessage(Resources.StringDecryptor.GetStringAt(6698));
				base.Close();
				// The list is reloaded after closing so it shows the saved name.
				groupListView.LoadGroups(null);
			}
			catch(Exception exp)
			{Utilities.UiResources.ShowMessage(exp.Message,Resources.StringDecryptor.GetStringAt(1522));
			}
			finally
			{this.Cursor=CPF.Cursors.Arrow;
			}
        }  
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseButton_Click(CPF.CpfObject sender,object args)
        {
            CloseDialog();
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TitleBar_MouseDown(CPF.CpfObject sender,object args)=>base.DragMove();
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelButton_Click(CPF.CpfObject sender,object args)
        {
            CloseDialog();
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveButton_Click(CPF.CpfObject sender,object args)
        {
            SaveChanges();
        }
    }        
}
