/*
 * Shows a pop-up list of a group's members to pick for a mention. RefreshMembers builds the rows
 * from the group, leaving out the signed-in account. UpdateMember adds or removes single rows
 * afterwards. Clicking a row passes its member to the mention text box held in SelectionHandler
 * and then raises Dismissed. Losing focus or clicking the close glyph also raises Dismissed. The
 * remove entry is shown only to the group's creator, and it passes null to InsertMention.
 */
using System;
using System.Collections.Generic;
using CPF;
using CPF.Controls;
using CPF.Drawing;
namespace EvteMex.Flat.Linux.Controls.Templates
{
    [CPF.Design.DesignerLoadStyleAttribute("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    public class GroupAtUserMenu : ContextMenu
    {
        private Picture topButton;
        private ListBox listBox;
        private TextBlock removeMenu;
        /// <summary>
        /// Set by RefreshMembers and read by OnInitialized for the creator check, so it must be
        /// loaded before initialization.
        /// </summary>
        private CydebexGroup backgroundGroup;
        private List<Contacts.MemberItem> listForListBox;

        /// <summary>
        /// Target of the InsertMention calls made on row and remove clicks; it must be assigned
        /// before either click happens.
        /// </summary>
        private ChatMentionInput.MentionTextBox selectCallbackForGroupAtUserMenu;
        internal ChatMentionInput.MentionTextBox SelectionHandler
        {
            get
            {
                return this.selectCallbackForGroupAtUserMenu;
            }
            set
            {
                this.selectCallbackForGroupAtUserMenu = value;
            }
        }

        internal event Action Dismissed;
        internal GroupAtUserMenu()
        {
        }
        protected override void InitializeComponent()
        {
            this.CommandContext = this;
            this.Width = 150;
            this.Height = 140f;
            this.Background = Color.Transparent;
            this.Children.Add(new CPF.Controls.Border()
            {
                Size = CPF.SizeField.Fill,
                Background = CPF.Drawing.Color.White,
                IsAntiAlias = true,
                ShadowColor = CPF.Drawing.Color.FromRgb(238, 238, 238),
                BorderThickness = new Thickness(1f),
                BorderType = CPF.Controls.BorderType.BorderThickness,
                BorderFill = CPF.Drawing.Color.FromRgb(238, 238, 238),
                Child = new CPF.Controls.Grid()
                {
         
                    Size = CPF.SizeField.Fill,
                    Children =
                    {
                        new CPF.Controls.Grid()
                        {
                            MarginTop = 0f,
                            Height = 30f,
                            Width = 150f,
                            Children =
                            {
                                new CPF.Controls.TextBlock()
                                {
                                    Visibility = CPF.Visibility.Collapsed,
                                    Name = "RemoveMenu",
                                    PresenterFor = this,
                                    MarginLeft = 10,
                                    Foreground = Color.SkyBlue,
                                    Text = "移出讨论组",
                                    Commands =
                                    {
                                        {
                                            "MouseLeftButtonDown",
                                            this.RemoveMenu_MouseLeftButtonDown
                                        }
                                    }
                                },
                                (new CPF.Controls.Border()
                                {
                                    Width = 26,
                                    Height = 26,
                                    Classes = ".TopButton",
                                    MarginRight = 0,
                                    Child = (new CPF.Controls.TextBlock()
                                    {
                                        Text = "\ue620",
                                        Cursor = Cursors.Hand,
                                        Commands =
                                        {
                                            {
                                                "MouseLeftButtonDown",
                                                this.Close_MouseLeftButtonDown
                                            }
                                        }
                                    })
                                })
                            }
                        },
                        new CPF.Controls.Grid()
                        {
                            Height = 110f,
                            Width = 150f,
                            MarginBottom = 0f,
                            Children =
                            {
                                new CPF.Controls.ListBox()
                                {
                                    MarginTop=0,
                                    Width=154,
                                    Height=110f,
                                    Name = "ListBox",
                                    PresenterFor = this,
                                    ItemTemplate = new GroupAtListBoxItem() {
                                        Commands = {  {
                                                "MouseLeftButtonDown",
                                                this.ListBoxItemTemplate_MouseLeftButtonDown
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            });

            if (!this.DesignMode)
            {
                this.topButton = this.FindPresenterByName<Picture>("topButton");
                this.listBox = this.FindPresenterByName<ListBox>("ListBox");
                this.removeMenu = this.FindPresenterByName<TextBlock>("RemoveMenu");
                this.LostFocus += GroupAtUserMenu_LostFocus;
            }
        }
        private void GroupAtUserMenu_LostFocus(object sender, RoutedEventArgs e)
        {
            this.parentMenuHiddenExecute();
        }
        /// <summary>
        /// Raises Dismissed only when a handler is attached, so closing with no subscriber does
        /// nothing.
        /// </summary>
        private void parentMenuHiddenExecute()
        {
            if (Dismissed != null)
            {
                this.Dismissed();
            }
        }
        /// <summary>
        /// Skips the signed-in account and any member the directory cannot resolve. A non-empty
        /// filter keeps only names that start with it: with the filter "Li", "Lily" stays and "Ali"
        /// is dropped. A null or empty filter keeps everyone.
        /// </summary>
        internal void RefreshMembers(string groupID, string filterText)
        {
            this.backgroundGroup = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(groupID, false);
            listForListBox = new List<Contacts.MemberItem>();
            foreach (var item in this.backgroundGroup.MemberList)
            {
                if (item == Client2.AppServices.GetChatContext().AccountId())
                {
                    continue;
                }
                CydebexUser user = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(item);
                if (user != null)
                {
                    if (!string.IsNullOrEmpty(filterText))
                    {
                        if (!user.Name.StartsWith(filterText))
                        {
                            continue;
                        }
                    }
                    listForListBox.Add(new Contacts.MemberItem(user));

                }
            }
            if (this.listBox != null)
            {
                // Clears the old selection before the new rows replace the old ones.
                this.listBox.SelectedIndex = -1;
                this.listBox.Items = listForListBox;
            }
        }
        /// <summary>
        /// Needs an earlier RefreshMembers call, which supplies both backgroundGroup and the rows.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            listBox.Items = listForListBox;

            var creator = this.backgroundGroup.CreatorID == Client2.AppServices.GetRapidPassiveEngine().CurrentUserID;
            if (creator)
            {
                this.removeMenu.Visibility = CPF.Visibility.Visible;
            }
        }
        public void TopButtonEnter()
        {
            if (this.topButton != null)
                this.topButton.Source = "res://EvteMex.Flat.Linux/search_group_cross_over.png";
        }

        public void TopButtonLeave()
        {

            if (this.topButton != null)
                this.topButton.Source = "res://EvteMex.Flat.Linux/search_group_cross.png";
        }
        /// <summary>
        /// When check is true, appends the looked-up user. When it is false, removes the first row
        /// with a matching ID, and does nothing if none matches. The list is then reassigned so the
        /// list box shows the change.
        /// </summary>
        internal void UpdateMember(string accout, bool check = true)
        {
            if (check)
            {
                var user = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(accout);
                listForListBox.Add(new Contacts.MemberItem(user));
            }
            else
            {
                var item2 = listForListBox.Find(a => a.ID == accout);
                if (item2 != null)
                {
                    listForListBox.Remove(item2);
                }

            }
            this.listBox.Items = listForListBox;
        }
        private void Close_MouseLeftButtonDown(CpfObject arg1, object arg2)
        {
            this.parentMenuHiddenExecute();
        }
        private void RemoveMenu_MouseLeftButtonDown(CpfObject arg1, object arg2)
        {
            this.SelectionHandler.InsertMention(null);
            this.parentMenuHiddenExecute();
        }
        private void ListBoxItemTemplate_MouseLeftButtonDown(CpfObject arg1, object arg2)
        {
            // The clicked row's DataContext is the MemberItem it was bound to from listForListBox.
            Contacts.MemberItem model = (Contacts.MemberItem)arg1.DataContext;


            this.SelectionHandler.InsertMention(model);
            this.parentMenuHiddenExecute();
        }
    }
}
