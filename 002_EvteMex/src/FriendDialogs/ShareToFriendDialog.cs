/*
 * Shows a small dialog for sending a friend request to the user name given to the constructor. On
 * initialization, the name is shown read-only. The group combo box is filled with the current
 * user's friend catalogs, minus "黑名单", and the first one is preselected. Confirm checks the name,
 * skips users who are already friends, and sends the request with the chosen catalog and the typed
 * text. It then closes with DialogResult true, while Cancel closes with false.
 */
using System;
using System.Collections.Generic;
using TalkBase;
using BaseWindows;
using Assets;

using CPF.Controls;
using CPF.Drawing;
using CPF;

namespace FriendDialogs
{
    class ShareToFriendDialog : FocusingWindow
    {
        #region 变量
        #region 页面控件
        TextBox tb_me;
        ComboBox cb_fre;
        Picture btn_top_back;
        TextBox tb_name;
        Button btn_history;
        Button btn_appraisal;
        /// <summary>
        /// Target user name; set once by the constructor and never edited in the dialog, because
        /// tb_me is read-only.
        /// </summary>
        string friend;
        public string GetFriendName()
        {
            return friend;
        }
        /// <summary>
        /// Filled by Confirm from the combo box just before the request is sent; it is empty before
        /// that.
        /// </summary>
        private string catalogName;
        public string CatalogName
        {
            get { return catalogName; }
        }
        #endregion
        #endregion
        public ShareToFriendDialog(string user)
        {
            friend = "";
            catalogName = "";
            friend = user;
        }
        protected override void InitializeComponent()
        {
            this.Title = "添加好友到群";
            this.Width = 321;
            this.Height = 194;
            this.CommandContext = this;
            this.Background = Color.Transparent;
             this.Children.Add(new Panel()
             {
                BorderThickness = 1,BorderType = BorderType.BorderThickness,  BorderFill = Color.FromRgb(212, 212, 212), ClipToBounds = true, Background = Color.FromRgb(212, 212,212), Size = SizeField.Fill, Children =
                {
                    new Panel()
                    {
                        Height=30, Width = 321,  Background = Color.FromRgb(212, 212, 212), MarginTop = 0, Children =
                        {
                            new TextBlock() { Text="添加好友到群", MarginLeft= 6 ,Foreground= Color.White },
                            new Button()
                            {
                                MarginTop=0, Name="btn_top_back", PresenterFor=this, MarginRight=0, Classes = "topBtn", Width = 28, Height = 28, ToolTip="关闭", IsAntiAlias=true, Commands={ { "MouseEnter", "TopButtonEnter" }, { "MouseLeave", "TopButtonLeave" },
                                { "MousePress", "btn_close_Click" } },
                                Content = new Picture() { Name="pic_top_back", PresenterFor=this, Width = 20, Height = 20, Source="icon/Flat/close.png" }
                            }
                        },  Commands = { { "MousePress", new Action<CpfObject, object>(TitleBar_MousePress) } }
                    },new Panel()
                    {
                        Width = 321,  Height=164, MarginBottom=0, Background= Color.FromRgb(255, 255, 255), Children =
                        {
                            new TextBlock(){ MarginLeft= 22, MarginTop= 24, Text="好友名称："},
                            new Border(){ MarginLeft= 88, MarginTop= 19, Width= 208, Height= 26, BorderFill = Color.FromRgb (190 , 190, 190), BorderThickness= 1, BorderType= BorderType.BorderThickness},
                            new TextBox(){ Name="tb_me", PresenterFor=this, IsReadOnly = true , Text="ert", MarginLeft= 89, MarginTop= 20, Width= 206, Height= 24, WordWarp=false, VScrollBarVisibility= ScrollBarVisibility.Hidden, HScrollBarVisibility= ScrollBarVisibility.Hidden, Background = Color.Transparent, BorderThickness = 0, BorderType= BorderType.BorderThickness },
                            new TextBlock(){ MarginLeft= 22, MarginTop= 60, Text="先加入群组："},
                            new ComboBox(){ Name="cb_fre", PresenterFor=this, BorderFill = Color.FromRgb (190 , 190, 190), BorderThickness= 1, BorderType= BorderType.BorderThickness, MarginLeft= 88, MarginTop= 55, Width= 208, Height= 26, Background= Color.FromRgb(255, 255, 255) },
                            new TextBlock(){ MarginLeft= 22, MarginTop= 95, Text="从事医生："},
                            new TextBox(){  AcceptsReturn=false, Name="tb_name", PresenterFor=this, MarginTop= 91, BorderFill = Color.FromRgb (190 , 190, 190), BorderThickness= 1, BorderType= BorderType.BorderThickness, Width= 208, Height= 28, MaxLength= 20, Background= Color.FromRgb(255, 255, 255), MarginLeft= 88, HScrollBarVisibility= ScrollBarVisibility.Hidden, VScrollBarVisibility= ScrollBarVisibility.Hidden, WordWarp=false },
                            new Button { Classes="btnSure", MarginLeft= 154, MarginTop= 128, Width= 64, Height= 26, Content= "确定", Background= Color.FromRgb(255, 255, 255), Commands={ { "Click", new Action<CpfObject, object>(LeftButton_Click) }} },
                            new Button { Classes="btnSure", MarginLeft= 232, MarginTop= 128, Width= 64, Height= 26, Content= "取消", Background= Color.FromRgb(255, 255, 255), Commands={ { "Click", new Action<CpfObject, object>(RightButton_Click) }} }
                        }
                    },
                }
            });
            LoadStyleFile(string.Format("ui/{0}/styles/form.zss", "Flat"), false);// 与皮肤样式文件。
            if (!DesignMode)
            {
                Icon = AvatarCache.GetStatusIconSheet();
                tb_me = FindPresenterByName<TextBox>("tb_me");
                tb_me.Text = friend;
                tb_name = FindPresenterByName<TextBox>("tb_name");
                cb_fre = FindPresenterByName<ComboBox>("cb_fre");
                List<string> catalogList = Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetFriendCatalogList();
                catalogList.Remove("黑名单");
                cb_fre.Items = catalogList;
                cb_fre.SelectedIndex = 0;
                btn_top_back = FindPresenterByName<Picture>("pic_top_back");
            }
        }

        #region 事件处理
        /// <summary>
        /// 标题栏关闭按钮
        /// </summary>
        void btn_close_Click()
        {
            Close();
        
        }
        public void TopButtonEnter()
        {
            // Swaps the close icon to its hover image; TopButtonLeave restores the normal one.
            btn_top_back.Source = "icon/Flat/close-hover.png";
        }
        public void TopButtonLeave()
        {
            btn_top_back.Source = "icon/Flat/close.png";
        }
        private void Cancel()
        {
            // A false result lets the caller tell a cancel apart from a request that was sent.
            this.DialogResult = false;
            this.Close();
        }
        private void Confirm()
        {
            if (friend.Length == 0 )
            {
                Dialogs3.Notifier.ShowMessage("请输入正确的用户名！"); return;
            }
            try
            {
                // Blocks duplicate requests to anyone already in any of the current user's
                // catalogs.
                if (Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetAllFriendList().Contains(friend))
                {
                    Dialogs3.Notifier.ShowMessage("他是你的好友！"); return;
                }
                catalogName = cb_fre.SelectedValue.ToString();
                string desc = tb_name.Text ?? "";
               

                Client2.AppServices.GetChatContext().Session().RequestAddFriend(friend, CatalogName, desc);
             
                // This is reached only if RequestAddFriend returned without throwing. On an exception the
                // dialog stays open with the error text.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                Dialogs3.Notifier.ShowMessage("发送操作过程中有错误：" + ex.Message);
            }
        }
        #endregion
        #region 拖动与移动
        /// <summary>
        /// Pressing anywhere on the title bar starts a window drag.
        /// </summary>
        private void TitleBar_MousePress(CPF.CpfObject e, object g)
           => DragMove();

        private void LeftButton_Click(CPF.CpfObject e, object g)
        {
            Confirm();
        }

        private void RightButton_Click(CPF.CpfObject e, object g)
        {
            Cancel();
        }
        #endregion
    }
}
