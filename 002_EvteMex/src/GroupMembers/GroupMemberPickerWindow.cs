/*
 * Builds a window for choosing group members: a friend list on the left feeds picks into a
 * selected list on the right, which starts filled with the group's current members other than the
 * signed-in user. LoadMembers, run from InitializeComponent outside design mode, reads the group
 * stored by Initialize, so Initialize must be called first. The selection lives in the view
 * model's collection, and its Count is rewritten after every add or remove so that the header's
 * bound count text follows it. Confirm and cancel set DialogResult, and callers read the chosen
 * IDs through GetSelectedUserIds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Shapes;
using CPF.Styling;
using Resources;
using TalkBase;

namespace GroupMembers
{
    internal class GroupMemberPickerWindow : BaseWindows.FocusingWindow
    {
        EvteMex.CydebexGroup group;
        GroupMemberViewModel viewModel;
        /// <summary>
        /// Set only at the end of LoadMembers; until then, removals skip the creator checks.
        /// </summary>
        Boolean initialized;
        /// <summary>
        /// True when the signed-in account created the group; while initialized, only the creator
        /// may remove members.
        /// </summary>
        Boolean isCreator;
        CPF.Controls.ListBox selectedListBox;
        FriendsUi.FriendListControl friendListControl;
        TextBlock countTextBlock;
        TextBox searchTextBox;
        public Panel ContentPanel;
        /// <summary>
        /// Defaults to true; when false, LoadMembers drops the signed-in account from the friend
        /// list.
        /// </summary>
        Boolean showSelf;

        public GroupMemberPickerWindow()
        {
            viewModel = new GroupMemberViewModel();
            initialized = false;
            showSelf = true;
        }

        /// <summary>
        /// Returns the IDs in selection order in a new list, which is empty when nothing is
        /// selected.
        /// </summary>
        public List<String> GetSelectedUserIds()
        {
            List<String> userIds = new List<String>();

            foreach (SelectedUserModel selected in viewModel.UserSelectedModels)
            {
                userIds.Add(selected.ID);
            }

            return userIds;
        }

        public void Initialize(EvteMex.CydebexGroup e, Boolean g)
        {
            group = e;
            showSelf = g;
        }

        /// <summary>
        /// Replaces the selection with a new collection, so calling this again rebuilds the list
        /// instead of appending to it.
        /// </summary>
        public void LoadMembers()
        {
            friendListControl.LoadAllFriends();

            if (!showSelf)
            {
                friendListControl.RemoveUserById(Client2.AppServices.GetChatContext().AccountId());
            }

            isCreator = group.CreatorID == Client2.AppServices.GetChatContext().AccountId();
            viewModel.UserSelectedModels = new CPF.Collection<SelectedUserModel>();

            foreach (String memberId in group.MemberList)
            {
                // The signed-in user is never pre-selected, whatever showSelf says.
                if (memberId == Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserID)
                {
                    continue;
                }

                EvteMex.CydebexUser member = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(memberId);
                AddSelectedUser(member);
            }

            DataContext = viewModel;
            initialized = true;
        }

        protected override void InitializeComponent()
        {
            Size = CPF.SizeField.Fill;
            CommandContext = this;
            CPF.ViewFill closeIconFill = (CPF.ViewFill) StringDecryptor.GetStringAt(3522);
            CPF.ViewFill closeHoverFill = (CPF.ViewFill) StringDecryptor.GetStringAt(4364);
            Title = StringDecryptor.GetStringAt(6572);
            Width = 600;
            Height = 612;
            Background = null;
            UIElementCollection rootChildren = Children;
            Panel framePanel = new Panel();
            framePanel.BorderFill = (CPF.ViewFill) StringDecryptor.GetStringAt(7432);
            framePanel.BorderThickness = new CPF.Thickness(2, 2, 2, 2);
            framePanel.BorderType = CPF.Controls.BorderType.BorderThickness;
            framePanel.ClipToBounds = true;
            framePanel.Background = (CPF.ViewFill) StringDecryptor.GetStringAt(6264);
            framePanel.MarginRight = 0;
            framePanel.Width = (CPF.FloatField) StringDecryptor.GetStringAt(3154);
            framePanel.Height = (CPF.FloatField) StringDecryptor.GetStringAt(3154);
            UIElementCollection frameChildren = framePanel.Children;

            Panel headerPanel = new Panel()
            {
                Height = 66,
                Width = (CPF.FloatField) StringDecryptor.GetStringAt(3154),
                MarginTop = 0,
                Background = (CPF.ViewFill) StringDecryptor.GetStringAt(7432)
            };

            headerPanel.Children.Add(new CPF.Controls.Picture()
            {
                MarginTop = 0,
                MarginLeft = 0,
                Width = 24,
                Height = 24,
                Source = StringDecryptor.GetStringAt(20838)
            });

            headerPanel.Children.Add(new CPF.Controls.TextBlock()
            {
                MarginTop = 4,
                MarginLeft = 24,
                Text = StringDecryptor.GetStringAt(25072)
            });

            UIElementCollection headerChildren = headerPanel.Children;

            Panel searchPanel = new Panel()
            {
                PresenterFor = this,
                Name = StringDecryptor.GetStringAt(25084),
                MarginLeft = 7,
                MarginBottom = 4,
                Width = 272,
                Height = 28,
                Background = (CPF.ViewFill) StringDecryptor.GetStringAt(3522)
            };

            UIElementCollection searchChildren = searchPanel.Children;

            Border searchBorder = new Border()
            {
                Width = 272,
                Height = 28,
                BorderFill = (CPF.ViewFill) StringDecryptor.GetStringAt(7432),
                BorderThickness = new CPF.Thickness(2, 2, 2, 2),
                BorderType = CPF.Controls.BorderType.BorderThickness
            };

            searchChildren.Add(searchBorder);

            searchPanel.Children.Add(new CPF.Controls.Picture()
            {
                MarginLeft = 6f,
                MarginTop = 6f,
                Width = 16,
                Height = 16,
                Stretch = CPF.Controls.Stretch.Fill,
                Source = StringDecryptor.GetStringAt(25110)
            });

            UIElementCollection searchBoxChildren = searchPanel.Children;

            TextBox searchInput = new TextBox()
            {
                Classes = (CPF.Classes) StringDecryptor.GetStringAt(4198),
                Name = StringDecryptor.GetStringAt(25216),
                PresenterFor = this,
                AcceptsReturn = false,
                MarginLeft = 22,
                MarginTop = 1.5f,
                Width = 230,
                Height = 24,
                WordWarp = false
            };

            searchInput.BorderThickness = new CPF.Thickness(0, 0, 0, 0);
            searchInput.BorderType = CPF.Controls.BorderType.BorderThickness;
            searchInput.HScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden;
            searchBoxChildren.Add(searchInput);

            UIElementCollection clearButtonChildren = searchPanel.Children;

            Button clearButton = new Button()
            {
                Classes = (CPF.Classes) StringDecryptor.GetStringAt(25238),
                MarginRight = 4,
                MarginTop = 3,
                Width = 22,
                Height = 22,
                Content = new CPF.Controls.Picture()
                {
                    Width = 22,
                    Height = 22,
                    Stretch = CPF.Controls.Stretch.Fill,
                    Source = StringDecryptor.GetStringAt(25264)
                }
            };

            clearButton.Commands.Add(StringDecryptor.GetStringAt(3772), OnClearSearchClick);
            clearButtonChildren.Add(clearButton);
            headerChildren.Add(searchPanel);
            UIElementCollection headerCloseChildren = headerPanel.Children;

            Panel closePanel = new Panel()
            {
                MarginRight = 0f,
                MarginTop = 0f,
                Name = StringDecryptor.GetStringAt(7742),
                ToolTip = StringDecryptor.GetStringAt(3224),
                Width = 30f,
                Height = 30f
            };

            UIElementCollection firstLineChildren = closePanel.Children;

            Line firstLine = new Line()
            {
                MarginTop = 8,
                MarginLeft = 8
            };

            CPF.Drawing.Point firstStart = new CPF.Drawing.Point(1, 1);
            firstLine.StartPoint = firstStart;
            CPF.Drawing.Point firstEnd = new CPF.Drawing.Point(14, 13);
            firstLine.EndPoint = firstEnd;
            firstLine.StrokeStyle = (CPF.Drawing.Stroke) StringDecryptor.GetStringAt(7584);
            firstLine.IsAntiAlias = true;
            firstLine.StrokeFill = closeIconFill;
            firstLineChildren.Add(firstLine);

            UIElementCollection secondLineChildren = closePanel.Children;

            Line secondLine = new Line()
            {
                MarginTop = 8,
                MarginLeft = 8
            };

            CPF.Drawing.Point secondStart = new CPF.Drawing.Point(14, 1);
            secondLine.StartPoint = secondStart;
            CPF.Drawing.Point secondEnd = new CPF.Drawing.Point(1, 13);
            secondLine.EndPoint = secondEnd;
            secondLine.StrokeStyle = (CPF.Drawing.Stroke) StringDecryptor.GetStringAt(7584);
            secondLine.IsAntiAlias = true;
            secondLine.StrokeFill = closeIconFill;
            secondLineChildren.Add(secondLine);

            closePanel.Commands.Add(StringDecryptor.GetStringAt(3344), (sender, e) => { });
            closePanel.Commands.Add(StringDecryptor.GetStringAt(3344), OnCloseClick);

            closePanel.Triggers.Add(new Trigger(StringDecryptor.GetStringAt(7590), CPF.Relation.Me, null)
            {
                Setters = {{StringDecryptor.GetStringAt(7616), closeHoverFill}}
            });

            headerCloseChildren.Add(closePanel);

            UIElementCollection countChildren = headerPanel.Children;

            TextBlock countText = new TextBlock()
            {
                Name = StringDecryptor.GetStringAt(25360),
                PresenterFor = this,
                MarginLeft = 337,
                MarginTop = 41,
                Text = StringDecryptor.GetStringAt(25396),
                FontSize = 15
            };

            countText.Bindings.Add(StringDecryptor.GetStringAt(11258), StringDecryptor.GetStringAt(25418), null, CPF.BindingMode.OneWay, (value) => StringDecryptor.GetStringAt(51034) + (value != null ? value.ToString() : null) + StringDecryptor.GetStringAt(51050), null, null, null);
            countChildren.Add(countText);

            headerPanel.Commands.Add(StringDecryptor.GetStringAt(3344), OnHeaderMouseDown);
            frameChildren.Add(headerPanel);
            UIElementCollection frameBodyChildren = framePanel.Children;

            Panel bodyPanel = new Panel()
            {
                Height = 502,
                Width = (CPF.FloatField) StringDecryptor.GetStringAt(3154),
                MarginTop = 66
            };

            bodyPanel.Children.Add(new FriendsUi.FriendListControl()
            {
                Name = StringDecryptor.GetStringAt(25432),
                PresenterFor = this,
                MarginLeft = 3,
                Width = 290,
                Height = 500
            });

            UIElementCollection bodyChildren = bodyPanel.Children;

            ScrollViewer selectedScroll = new ScrollViewer()
            {
                Background = (CPF.ViewFill) StringDecryptor.GetStringAt(3522),
                MarginRight = 3,
                Width = 290,
                Height = 500
            };

            WrapPanel selectedWrap = new WrapPanel()
            {
                Size = CPF.SizeField.Fill
            };

            UIElementCollection wrapChildren = selectedWrap.Children;

            ListBox selectedList = new ListBox()
            {
                Name = StringDecryptor.GetStringAt(25466),
                PresenterFor = this,
                Size = CPF.SizeField.Fill,
                ItemTemplate = typeof(ListBoxItems.ContactListItem)
            };

            selectedList.Bindings.Add(StringDecryptor.GetStringAt(8232), StringDecryptor.GetStringAt(25508));
            wrapChildren.Add(selectedList);
            selectedScroll.Content = selectedWrap;
            bodyChildren.Add(selectedScroll);
            frameBodyChildren.Add(bodyPanel);

            UIElementCollection frameFooterChildren = framePanel.Children;

            Panel footerPanel = new Panel()
            {
                Height = 44,
                Width = (CPF.FloatField) StringDecryptor.GetStringAt(3154),
                MarginBottom = 0
            };

            UIElementCollection cancelChildren = footerPanel.Children;

            Button cancelButton = new Button()
            {
                Classes = (CPF.Classes) StringDecryptor.GetStringAt(3744),
                MarginLeft = 430,
                MarginTop = 9,
                Width = 64,
                Height = 26,
                BorderFill = (CPF.ViewFill) StringDecryptor.GetStringAt(4230),
                BorderThickness = new CPF.Thickness(1, 1, 1, 1),
                BorderType = CPF.Controls.BorderType.BorderThickness,
                Content = StringDecryptor.GetStringAt(1718),
                Background = (CPF.ViewFill) StringDecryptor.GetStringAt(3522)
            };

            cancelButton.Commands.Add(StringDecryptor.GetStringAt(3772), OnCancelClick);
            cancelChildren.Add(cancelButton);

            UIElementCollection confirmChildren = footerPanel.Children;

            Button confirmButton = new Button()
            {
                Classes = (CPF.Classes) StringDecryptor.GetStringAt(3744),
                MarginLeft = 508,
                MarginTop = 9,
                Width = 64,
                Height = 26,
                BorderFill = (CPF.ViewFill) StringDecryptor.GetStringAt(4230),
                BorderThickness = new CPF.Thickness(1, 1, 1, 1),
                BorderType = CPF.Controls.BorderType.BorderThickness,
                Content = StringDecryptor.GetStringAt(3786),
                Background = (CPF.ViewFill) StringDecryptor.GetStringAt(3522)
            };

            confirmButton.Commands.Add(StringDecryptor.GetStringAt(3772), OnConfirmClick);
            confirmChildren.Add(confirmButton);
            frameFooterChildren.Add(footerPanel);
            rootChildren.Add(framePanel);
            LoadStyleFile(string.Format(StringDecryptor.GetStringAt(3794), StringDecryptor.GetStringAt(3834)), false);

            if (!DesignMode)
            {
                friendListControl = FindPresenterByName<FriendsUi.FriendListControl>(StringDecryptor.GetStringAt(25432));
                friendListControl.AddUserSelected(OnFriendSelected);
                selectedListBox = FindPresenterByName<CPF.Controls.ListBox>(StringDecryptor.GetStringAt(25466));
                searchTextBox = FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(25216));
                searchTextBox.KeyDown += OnSearchKeyDown;
                countTextBlock = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(25360));
                LoadMembers();
            }
        }

        /// <summary>
        /// While initialized, a non-creator gets a message and nothing is removed, and even the
        /// creator cannot remove the creator's own entry. Before initialization, any non-null model
        /// is removed.
        /// </summary>
        public void UserSelectedListBoxItemTemplate_RemoveUserSelectedItemEvent(SelectedUserModel model)
        {
            if (model == null)
            {
                return;
            }

            if (initialized)
            {
                if (!isCreator)
                {
                    Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(25548));

                    return;
                }

                if (model.ID == group.CreatorID)
                {
                    Dialogs3.Notifier.ShowMessage(StringDecryptor.GetStringAt(25564));

                    return;
                }
            }

            viewModel.UserSelectedModels.Remove(model);
            viewModel.Count = viewModel.UserSelectedModels.Count;
        }

        private void OnFriendSelected(Contacts.MemberItem e)
        {
            AddSelectedUser(e);
        }

        private void AddSelectedUser(EvteMex.CydebexUser e)
        {
            if (e == null)
            {
                return;
            }

            // Matching is by ID, so picking an already selected friend again changes nothing.
            if (viewModel.UserSelectedModels.Exists(selected => selected.ID == e.ID))
            {
                return;
            }

            // The avatar is fetched once here and stored in the model.
            SelectedUserModel s = new SelectedUserModel(e.ID, e.Name, Assets.AvatarCache.GetHeadImage(e));
            viewModel.UserSelectedModels.Add(s);
            viewModel.Count = viewModel.UserSelectedModels.Count;
        }

        private void OnSearchKeyDown(Object e, KeyEventArgs g)
        {
            if (g.Key == CPF.Input.Keys.Enter)
            {
                SearchUsers();
            }
        }

        /// <summary>
        /// Trims the text and replaces the friend list with the directory's matches. ClearSearch
        /// restores the full list.
        /// </summary>
        private void SearchUsers()
        {
            String searchText = searchTextBox.Text.Trim();
            List<EvteMex.CydebexUser> foundUsers = Client2.AppServices.GetChatContext().GetTalkDirectory().FindUserOrFriends(searchText);
            friendListControl.ShowFriends(StringDecryptor.GetStringAt(25584), foundUsers);
        }

        private void ClearSearch()
        {
            searchTextBox.Text = string.Empty;
            friendListControl.LoadAllFriends();
        }

        private void OnClearSearchClick(CPF.CpfObject e, object g)
        {
            ClearSearch();
        }

        private void OnCloseClick(CPF.CpfObject e, object g)
        {
            (g as CPF.Input.MouseButtonEventArgs).Handled = true;
            Close();
        }

        private void OnHeaderMouseDown(CPF.CpfObject e, object g)
        {
            DragMove();
        }

        private void OnCancelClick(CPF.CpfObject e, object g)
        {
            // False tells the caller to ignore the selection. Confirm sets true.
            DialogResult = false;
            Close();
        }

        private void OnConfirmClick(CPF.CpfObject e, object g)
        {
            DialogResult = true;
            Close();
        }
    }
}
