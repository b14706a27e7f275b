/*
 * Shows one entry of the contact tree as a small picture and a name, and reacts to mouse and
 * context-menu input on it. Pressing the mouse selects only this entry. For a user entry it shows
 * that user's details in the main window, and a button other than the right one toggles the
 * entry's expansion. The context menu exists only for user entries other than the account's own.
 * It opens the main window's chat view, a per-contact ChatHistoryWindow, or the chat launcher.
 */
namespace App.Chat.Contacts {
    using System;
    using System.Collections.Generic;
    using CPF;
    using CPF.Input;
    using CPF.Controls;
    using CPF.Design;
    using CPF.Drawing;
    using CPF.Styling;
    using EvteMex;
    using TalkBase;
    using App.OrganizationModels;
    using Client2;
    using ContactModels;
    using Login;
    using global::Contacts;
    using ChatStart;
    using ChatInfo.Views;
    using ChatRecords2;
    using ChatHistoryWindows;
    using global::Imaging;
    using EvteMex.Flat.Linux.Views;

    /// <summary>
    /// 好友列表的项
    /// </summary>
    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Main.css")]
    class ContactTreeItem : TreeViewContentTemplate {
        /// <summary>
        /// Entries whose unit type is set, and the user's own entry, get no context menu.
        /// </summary>
        protected override void InitializeComponent() {
            ContactModel p = this.DataContext as ContactModel;

            //如果是用户
            if (p.IsUnitTypeUnset() && p.ID != AppServices.GetChatContext().AccountId()) {
                var contextMenu = new ContextMenu {
                    Items = new[]{
                        new MenuItem{ Header = "Chat",
                            Commands = {{"MouseDown", (s, e) => this.Friend_Item_DoubleClick(s)}}},
                        new MenuItem{ Header = "SendFileText",
                            Commands = {{"MouseDown", (s, e) => this.Friend_ChateFile_Fast(s)}}},
                        new MenuItem{ Header = "Properties",
                            Commands = {{"MouseDown", (s, e) => this.Friend_Properties_Fast(s)}}},
                    }
                };

                this.ContextMenu = contextMenu;
            }

            #region 布局

            this.Children.Add(
                new StackPanel {
                    Width = 170,
                    Orientation = Orientation.Horizontal,
                    Children = {
                        new Picture{
                            MarginLeft =5,
                            MarginBottom = 6,
                            Width = 18,
                            Height = 18,
                            Stretch = Stretch.Fill,
                            Bindings = {{ nameof(Picture.Source), "DataContext.Image" }},
                        },
                        new TextBlock {
                            Height = 18,
                            MaxWidth = 140,
                            TextTrimming = TextTrimming.CharacterEllipsis,
                            MarginLeft =5,
                            MarginBottom = 5,
                            Bindings = {{ nameof(TextBlock.Text), "Name" }},
                        }
                    },
                    Commands = {
                        {"MouseDown", (s, e) => this.SetMouseStyle((UIElement)s) },
                        {"MouseDown", (s, e) => this.Item_MouseDown(s, e) },
                    },
                    Triggers = {
                        new Trigger{
                            //绑定鼠标悬停的属性
                            Property = "IsMouseOver",
                            Setters = {{"Background","#C8E7F7"}}
                        }
                    }
                });
            #endregion
        }

        private void Item_MouseDown(object sender, object args) {
            TreeViewItem.SingleSelect();
            // An as-cast, so arguments that are not MouseButtonEventArgs leave p null and the next
            // line throws.
            MouseButtonEventArgs p = (args as MouseButtonEventArgs);
            
            if (p.MouseButton == MouseButton.Right) {
            } else {
                TreeViewItem.IsExpanded = !TreeViewItem.IsExpanded;
            }
        }

        /// <summary>
        /// Entries with no data or with a set unit type do nothing. Any other entry is looked up by
        /// ID and shown in the main window, then focus returns to this item.
        /// </summary>
        private void SetMouseStyle(UIElement p) {
            ContactModel user = (ContactModel)p.DataContext;
            if (user == null || !user.IsUnitTypeUnset()) {
                return;
            } else {
                CydebexUser friend = AppServices.GetChatContext().GetTalkDirectory().GetUser(user.ID);//获得联系人实例
                MemberItem friendDetail = new MemberItem(friend);
                LoginWindow.mainWin.ShowReceivedUser(friendDetail);
                this.Focus();
            }
        }

        private void Friend_Properties_Fast(object sender) {
            ContactModel p = this.DataContext as ContactModel;
            if (p == null) {
            } else FriendChatLauncher.StartChat((Window)this.Root, AppServices.GetChatContext(), p.ID);
        }

        /// <summary>
        /// Builds a summary for the main window's chat view, filling LastWords from the first
        /// record of the chat page. Type 0 uses the text, 1 uses "[图片]", 2 uses "[文件]", and any
        /// other type leaves it unchanged.
        /// </summary>
        private void Friend_Item_DoubleClick(object sender) {
            ContactModel p = this.DataContext as ContactModel;
            if (p == null) {
            } else {
                IUnit unit = AppServices.GetChatContext().GetTalkDirectory().FindUnit(p.ID);
                ChatInfoPanel chatInfoPanel = new ChatInfoPanel();

                ChatSummary item = chatInfoPanel.ToListItem(unit);
                ChatRecordPage chattingRecords = chatInfoPanel.GetChatRecordPage2(unit);
                if(chattingRecords != null && chattingRecords.Content.Count > 0){
                    ChatMessageRecord record = chattingRecords.Content[0];
                    if (record.ChatMessageType == 0) {
                            item.LastWords = record.ContentString;
                        }

                    if (record.ChatMessageType == 1) {
                            item.LastWords = "[图片]";
                        }

                    if (record.ChatMessageType == 2) {
                            item.LastWords = "[文件]";
                        }
                }

                // An empty speak time is filled with the current local time in yyyy-MM-dd HH:mm:ss
                // form.
                if (string.IsNullOrEmpty(item.SpeakTime)) {
                    item.SpeakTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }

                LoginWindow.mainWin.OpenUserChat(item, true);//打开聊天窗口
            }
        }        

        private void Friend_ChateFile_Fast(object sender) {
            ContactModel p = this.DataContext as ContactModel;
            MainWindow main = LoginWindow.mainWin;

            if (p == null) {
                return;
            }

            // The map is created on first use. When a window for this ID is already in it, that
            // window is focused and no second one is opened.
            if (main.SessionMap == null) {
                main.SessionMap = new Dictionary<string, ChatHistoryWindow>();
            } else if (main.SessionMap.ContainsKey(p.ID)) {
                ChatHistoryWindow groupChating = main.SessionMap[p.ID];
                groupChating.Focus();
                return;
            }

            ChatHistoryWindow groupChatContent = new ChatHistoryWindow(p.ID, true);
            // Registered before showing, so a repeat call for the same ID finds this window.
            main.SessionMap.Add(p.ID, groupChatContent);

            ControlExtensions.ShowTopmost(groupChatContent);
            groupChatContent.ScrollToBottom();
        }
    }
}
