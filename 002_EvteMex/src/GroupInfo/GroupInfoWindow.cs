/*
 * Shows one group's details and its members in a window. The constructor builds the layout in
 * InitializeComponent, which also looks up the named text blocks, list box and pictures into
 * fields. LoadMembers then fills the shared viewModel's UserList from the group's member IDs, and
 * ShowGroupInfo writes the group's fields into the text blocks, so both need that lookup to have
 * run first. The add and remove pictures open an EditGroupMember dialog, and its Closed handler
 * reloads the group and its members. Clicking a member opens a FriendRequestWindow unless the
 * group's IsPrivate2 flag is set.
 */
using System;
using BaseWindows;
using Client2;
using FriendRequestDialogs;
using GroupListing;
using Imaging;
using Login;
using Resources;
using UserListModels;
using Contacts;
using WrapListBoxes;

namespace GroupInfo
{
    internal class GroupInfoWindow : FocusingWindow
    {
        /// <summary>
        /// Long-lived model that holds the member items; LoadMembers clears and refills its
        /// UserList in place instead of replacing it.
        /// </summary>
        private UserListModel viewModel;
        private CPF.Controls.TextBlock groupIdText;
        private CPF.Controls.TextBlock groupNameText;
        private CPF.Controls.TextBlock groupTypeText;
        private CPF.Controls.TextBlock creatorNameText;
        private CPF.Controls.TextBlock announceText;
        private CPF.Controls.TextBlock memberCountText;
        /// <summary>
        /// Set by the constructor and replaced by a freshly fetched copy each time LoadMembers
        /// reloads.
        /// </summary>
        private EvteMex.CydebexGroup group;
        private WrapListBox memberListBox;
        private CPF.Controls.Picture addMembersPicture;
        private CPF.Controls.Picture removeMembersPicture;
        private CPF.Controls.Picture closePicture;
        /// <summary>
        /// Guards InitializeComponent so the layout is built and looked up only once per window.
        /// </summary>
        private bool contentLoaded;

        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public GroupInfoWindow(EvteMex.CydebexGroup group)
        {
            viewModel = new UserListModel();
            contentLoaded = false;
            Closing += new System.EventHandler<CPF.Controls.ClosingEventArgs>(OnWindowClosing);
            // UserList must exist before LoadMembers adds to it.
            viewModel.UserList = new CPF.Collection<MemberItem>();
            // Runs before LoadMembers and ShowGroupInfo because they write to fields that this
            // call assigns through FindPresenterByName.
            InitializeComponent();
            this.group = group;
            LoadMembers(false);
            ShowGroupInfo();
        }

        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnInitialized()
        {
            base.OnInitialized();
            Cursor = CPF.Cursors.Arrow;
        }

        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void btn_close_Click()
        {
            Close();
        }

        /// <summary>
        /// Swaps the close picture's image on hover; TopButtonLeave restores the image that
        /// InitializeComponent first gave it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TopButtonEnter()
        {
            closePicture.Source = StringDecryptor.GetStringAt(3886);
        }

        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TopButtonLeave()
        {
            closePicture.Source = StringDecryptor.GetStringAt(3428);
        }

        /// <summary>
        /// Clears the settings host's detailWindow reference so it no longer points at this closing
        /// window.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnWindowClosing(object sender, CPF.Controls.ClosingEventArgs args)
        {
            LoginWindow.mainWin.GetCurrentUserProfile().GetSettingsHost().detailWindow = null;
        }

        /// <summary>
        /// Builds a 420 by 600 layout with a draggable title bar, an info panel of label and value
        /// rows (some collapsed), add and remove pictures, and a member list that uses a
        /// GroupListItem template. The add picture is shown only when
        /// AppServices.AllowAddGroupMember allows it. The cursor stays Wait until OnInitialized
        /// sets Arrow. In DesignMode the presenter fields are left unassigned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            Cursor = CPF.Cursors.Wait;
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Title = StringDecryptor.GetStringAt(13238);
            Width = 420;
            Height = 600;
            Background = null;
            CommandContext = this;

            var rootPanel = new CPF.Controls.Panel
            {
                BorderFill = CPF.Drawing.Color.FromRgb(212, 212, 212),
                BorderThickness = new CPF.Thickness(1, 1, 1, 1),
                BorderType = CPF.Controls.BorderType.BorderThickness,
                ClipToBounds = true,
                Background = CPF.Drawing.Color.White,
                MarginRight = 0f,
                Width = StringDecryptor.GetStringAt(3154),
                Height = StringDecryptor.GetStringAt(3154)
            };

            var titleBar = new CPF.Controls.Grid
            {
                Height = 30,
                Width = StringDecryptor.GetStringAt(3154),
                Background = StringDecryptor.GetStringAt(3166),
                MarginTop = 0
            };
            titleBar.Children.Add(new CPF.Controls.TextBlock
            {
                Foreground = CPF.Drawing.Color.White,
                FontSize = 12f,
                MarginTop = 5,
                MarginLeft = 6,
                Text = StringDecryptor.GetStringAt(13238)
            });
            var closeButton = new CPF.Controls.Button
            {
                MarginTop = 0,
                Name = StringDecryptor.GetStringAt(3184),
                PresenterFor = this,
                MarginRight = 0,
                Classes = StringDecryptor.GetStringAt(3204),
                Width = 28,
                Height = 28,
                ToolTip = StringDecryptor.GetStringAt(3224),
                IsAntiAlias = true
            };
            closeButton.Commands.Add(StringDecryptor.GetStringAt(3232), StringDecryptor.GetStringAt(3256), null);
            closeButton.Commands.Add(StringDecryptor.GetStringAt(3288), StringDecryptor.GetStringAt(3312), null);
            closeButton.Commands.Add(StringDecryptor.GetStringAt(3344), StringDecryptor.GetStringAt(3366), null);
            closeButton.Content = new CPF.Controls.Picture
            {
                Name = StringDecryptor.GetStringAt(3400),
                PresenterFor = this,
                Width = 20,
                Height = 20,
                Source = StringDecryptor.GetStringAt(3428)
            };
            titleBar.Children.Add(closeButton);
            titleBar.Commands.Add(StringDecryptor.GetStringAt(3344),
                new System.Action<CPF.CpfObject, object>(TitleBar_MouseDown));
            rootPanel.Children.Add(titleBar);

            var infoPanel = new CPF.Controls.Panel
            {
                Width = StringDecryptor.GetStringAt(3154),
                Height = 120,
                MarginTop = 30,
                Background = CPF.Drawing.Color.FromRgb(237, 238, 238)
            };
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                Visibility = CPF.Visibility.Collapsed,
                MarginLeft = 21,
                MarginTop = 10,
                Text = StringDecryptor.GetStringAt(4052)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                Visibility = CPF.Visibility.Collapsed,
                Name = StringDecryptor.GetStringAt(13248),
                PresenterFor = this,
                MarginLeft = 70,
                MarginTop = 10,
                Text = StringDecryptor.GetStringAt(13262)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                MarginBottom = 115,
                MarginLeft = 21,
                MarginTop = 10,
                Text = StringDecryptor.GetStringAt(6626)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                Name = StringDecryptor.GetStringAt(13286),
                PresenterFor = this,
                MarginBottom = 112,
                MarginLeft = 70,
                MarginTop = 10,
                Height = 18,
                TextTrimming = CPF.Drawing.TextTrimming.CharacterEllipsis,
                MaxWidth = 320,
                Text = StringDecryptor.GetStringAt(13304)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                Visibility = CPF.Visibility.Collapsed,
                MarginLeft = 21,
                MarginTop = 36,
                Text = StringDecryptor.GetStringAt(13314)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                Visibility = CPF.Visibility.Collapsed,
                Name = StringDecryptor.GetStringAt(13326),
                PresenterFor = this,
                MarginLeft = 70,
                MarginTop = 36,
                Text = StringDecryptor.GetStringAt(13354)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                MarginBottom = 60,
                MarginLeft = 21,
                MarginTop = 36,
                Text = StringDecryptor.GetStringAt(13364)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                Name = StringDecryptor.GetStringAt(13376),
                PresenterFor = this,
                MarginLeft = 70,
                MarginTop = 36,
                Text = StringDecryptor.GetStringAt(13408)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                MarginBottom = 40,
                MarginTop = 62,
                MarginLeft = 21,
                Text = StringDecryptor.GetStringAt(6638)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                Name = StringDecryptor.GetStringAt(13420),
                PresenterFor = this,
                MarginLeft = 70,
                MarginTop = 62,
                Height = 18,
                TextTrimming = CPF.Drawing.TextTrimming.CharacterEllipsis,
                MaxWidth = 320,
                Text = StringDecryptor.GetStringAt(13446)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                MarginLeft = 21,
                MarginTop = 88,
                Text = StringDecryptor.GetStringAt(13458)
            });
            infoPanel.Children.Add(new CPF.Controls.TextBlock
            {
                Name = StringDecryptor.GetStringAt(13470),
                PresenterFor = this,
                MarginLeft = 70,
                MarginTop = 88,
                Text = StringDecryptor.GetStringAt(13446)
            });
            var addPicture = new CPF.Controls.Picture
            {
                Name = StringDecryptor.GetStringAt(13494),
                PresenterFor = this,
                ToolTip = StringDecryptor.GetStringAt(13510),
                MarginRight = 6,
                MarginTop = 88,
                Width = 26,
                Height = 26,
                Stretch = CPF.Controls.Stretch.Fill,
                Cursor = CPF.Cursors.Hand,
                IsAntiAlias = true,
                Visibility = ControlExtensions.ToVisibility(AppServices.AllowAddGroupMember),
                Source = StringDecryptor.GetStringAt(13524)
            };
            addPicture.Commands.Add(StringDecryptor.GetStringAt(3344),
                new System.Action<CPF.CpfObject, object>(AddMembersPicture_Click));
            infoPanel.Children.Add(addPicture);
            var removePicture = new CPF.Controls.Picture
            {
                Name = StringDecryptor.GetStringAt(13646),
                PresenterFor = this,
                ToolTip = StringDecryptor.GetStringAt(13668),
                MarginRight = 38,
                MarginTop = 88,
                Width = 26,
                Height = 26,
                Stretch = CPF.Controls.Stretch.Fill,
                Cursor = CPF.Cursors.Hand,
                IsAntiAlias = true,
                Source = StringDecryptor.GetStringAt(13682)
            };
            removePicture.Commands.Add(StringDecryptor.GetStringAt(3344),
                new System.Action<CPF.CpfObject, object>(RemoveMembersPicture_Click));
            infoPanel.Children.Add(removePicture);
            rootPanel.Children.Add(infoPanel);

            var memberPanel = new CPF.Controls.Panel
            {
                MarginBottom = 0,
                Height = 445,
                Width = StringDecryptor.GetStringAt(3154)
            };
            var scrollViewer = new CPF.Controls.ScrollViewer
            {
                Width = StringDecryptor.GetStringAt(3154),
                Height = StringDecryptor.GetStringAt(3154)
            };
            var wrapPanel = new CPF.Controls.WrapPanel
            {
                Width = StringDecryptor.GetStringAt(3154),
                MarginTop = 0
            };
            var listBox = new WrapListBox
            {
                Name = StringDecryptor.GetStringAt(10178),
                PresenterFor = this,
                Size = CPF.SizeField.Fill
            };
            var memberTemplate = new GroupListItem();
            memberTemplate.Commands.Add(StringDecryptor.GetStringAt(3344),
                new System.Action<CPF.CpfObject, object>(MemberItem_MouseDown));
            listBox.ItemTemplate = memberTemplate;
            listBox.Bindings.Add(StringDecryptor.GetStringAt(8232), StringDecryptor.GetStringAt(10814),
                null, CPF.BindingMode.OneWay, null, null, null, null);
            wrapPanel.Children.Add(listBox);
            scrollViewer.Content = wrapPanel;
            memberPanel.Children.Add(scrollViewer);
            rootPanel.Children.Add(memberPanel);
            Children.Add(rootPanel);

            LoadStyleFile(string.Format(StringDecryptor.GetStringAt(3794),
                StringDecryptor.GetStringAt(3834)), false);
            if (!DesignMode)
            {
                closePicture = FindPresenterByName<CPF.Controls.Picture>(StringDecryptor.GetStringAt(3400));
                groupIdText = FindPresenterByName<CPF.Controls.TextBlock>(StringDecryptor.GetStringAt(13248));
                groupNameText = FindPresenterByName<CPF.Controls.TextBlock>(StringDecryptor.GetStringAt(13286));
                groupTypeText = FindPresenterByName<CPF.Controls.TextBlock>(StringDecryptor.GetStringAt(13326));
                creatorNameText = FindPresenterByName<CPF.Controls.TextBlock>(StringDecryptor.GetStringAt(13376));
                announceText = FindPresenterByName<CPF.Controls.TextBlock>(StringDecryptor.GetStringAt(13420));
                memberCountText = FindPresenterByName<CPF.Controls.TextBlock>(StringDecryptor.GetStringAt(13470));
                memberListBox = FindPresenterByName<WrapListBox>(StringDecryptor.GetStringAt(10178));
                addMembersPicture = FindPresenterByName<CPF.Controls.Picture>(StringDecryptor.GetStringAt(13494));
                removeMembersPicture = FindPresenterByName<CPF.Controls.Picture>(StringDecryptor.GetStringAt(13646));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowEditMembersDialog(bool isAdding)
        {
            // The tooltip is blanked while the dialog is open and restored after ShowDialog
            // returns.
            if (isAdding)
            {
                addMembersPicture.ToolTip = "";
            }
            else
            {
                removeMembersPicture.ToolTip = "";
            }
            EvteMex.Flat.Linux.Views.EditGroupMember dialog = new EvteMex.Flat.Linux.Views.EditGroupMember();
            dialog.SetCanEditMembers(true);
            dialog.IsAddingMembers = isAdding;
            dialog.IsMemberListDirty = true;
            dialog.GroupId = group.ID;
            dialog.ShowDialog(null);
            // Once the dialog closes, EditGroupMember_Closed reloads the member list through
            // LoadMembers(true).
            dialog.Closed += new System.EventHandler(EditGroupMember_Closed);
            if (isAdding)
            {
                addMembersPicture.ToolTip = StringDecryptor.GetStringAt(13510);
            }
            else
            {
                removeMembersPicture.ToolTip = StringDecryptor.GetStringAt(13668);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EditGroupMember_Closed(object sender, System.EventArgs args)
        {
            LoadMembers(true);
        }

        /// <summary>
        /// With reload false it appends to the list as it stands. The constructor uses this on an
        /// empty list. With reload true it first refetches the group and clears the list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadMembers(bool reload)
        {
            if (reload)
            {
                // The second argument to GetOrLoadGroup is true, so the group is fetched again by
                // its ID rather than the old copy being kept.
                group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(group.ID, true);
                // Points the DataContext at a new empty model while viewModel is cleared and
                // refilled; it is set back to viewModel below.
                DataContext = new UserListModel();
                viewModel.UserList.Clear();
            }
            // One MemberItem is added per member ID. For example, three IDs give three items, each
            // built from whatever GetUser returns.
            foreach (string memberId in group.MemberList)
            {
                EvteMex.CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetUser(memberId);
                viewModel.UserList.Add(new MemberItem(user));
            }
            DataContext = viewModel;
            // The count shown comes from group.MemberCount, not from the number of items added
            // above.
            memberCountText.Text = string.Format(StringDecryptor.GetStringAt(13810), group.MemberCount);
        }

        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowUserInfo(EvteMex.CydebexUser user)
        {
            // A null user opens no window.
            if (null == user)
            {
                return;
            }
            FriendRequestWindow window = new FriendRequestWindow(user, true);
            window.ShowDialog(null);
        }

        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowGroupInfo()
        {
            // If the ID starts with the prefix string, only its first character is removed before
            // display.
            groupIdText.Text = group.ID.StartsWith(StringDecryptor.GetStringAt(724))
                ? group.ID.Remove(0, 1)
                : group.ID;
            groupNameText.Text = group.Name;
            creatorNameText.Text = AppServices.GetChatContext().GetTalkDirectory().GetUserName(group.CreatorID);
            announceText.Text = group.Announce;
            // The type row shows one of two strings depending on IsPrivate2.
            groupTypeText.Text = group.IsPrivate2
                ? StringDecryptor.GetStringAt(5382)
                : StringDecryptor.GetStringAt(13354);
        }

        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void TitleBar_MouseDown(CPF.CpfObject sender, object args) => DragMove();

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddMembersPicture_Click(CPF.CpfObject sender, object args)
        {
            ShowEditMembersDialog(true);
        }

        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RemoveMembersPicture_Click(CPF.CpfObject sender, object args)
        {
            ShowEditMembersDialog(false);
        }

        [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void MemberItem_MouseDown(CPF.CpfObject sender, object args)
        {
            // Members of a group with IsPrivate2 set cannot be opened from this list.
            if (group.IsPrivate2)
            {
                return;
            }
            // Clicks whose item context is not a CydebexUser are ignored.
            EvteMex.CydebexUser user = sender.DataContext as EvteMex.CydebexUser;
            if (user == null)
            {
                return;
            }
            ShowUserInfo(user);
        }
    }
}
