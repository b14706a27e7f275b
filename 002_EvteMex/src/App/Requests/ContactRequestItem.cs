/*
 * A list item that shows one friend request or group invitation, with its time, the other party's
 * avatar and name, a message, and either accept and refuse buttons or a status label.
 * InitializeComponent builds the layout once and binds the named presenters to fields.
 * ShowFriendRequest or ShowGroupRequest then fills the item and records the request kind, the
 * other party's id and the group id, which the click handlers later pass to the chat session.
 * RefreshTips and ShowStatus control the action area. The Show methods depend on the fields that
 * InitializeComponent binds only outside design mode, so they must run after construction.
 */
using CPF;
using CPF.Drawing;
using CPF.Controls;
using CPF.Design;
using CPF.Shapes;
using CPF.Linux;
using CPF.Styling;
using CPF.Input;
using CPF.Platform;
using EvteMex;
using TalkBase;
using Assets;
using Client2;
using FriendRequestDialogs;
using GroupInfo;

namespace App.Requests
{
    /// <summary>
    /// 加好友/入群请求通知
    /// </summary>
    [DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls/Stylesheet1.css")]
    internal class ContactRequestItem : ListBoxItem
    {
        private TextBlock lblTime;
        /// <summary>
        /// 顶部说明
        /// </summary>
        private TextBlock lblWhich;
        /// <summary>
        /// 消息框
        /// </summary>
        private TextBlock lblMsg;
        /// <summary>
        /// 提示，如已同意已拒绝
        /// </summary>
        private TextBlock lblTips;
        /// <summary>
        /// 图像，显示请求人或答复人的头像
        /// </summary>
        private Picture picUser;
        /// <summary>
        /// 拒绝按钮
        /// </summary>
        private Button btnRefuse;
        /// <summary>
        /// 同意按钮
        /// </summary>
        private Button btnAccept;
        /// <summary>
        /// 好友请求还是建群请求
        /// </summary>
        private TalkBase.NotifyType requesttype;
        /// <summary>
        /// 当前登录用户是申请人还是答复人
        /// </summary>
        private bool isrequesterme;
        /// <summary>
        /// 请求人ID或答复人ID
        /// </summary>
        private string friendId;
        /// <summary>
        /// 有关的群ID
        /// </summary>
        private string groupId;
        /// <summary>
        /// 界面是否已初始化
        /// </summary>
        private bool picuserchanged;

        /// <summary>
        /// These defaults describe an empty friend-kind item until a Show method runs;
        /// picuserchanged starts false so that InitializeComponent below actually builds the
        /// layout.
        /// </summary>
        public ContactRequestItem() :base()
        {
            this.requesttype = TalkBase.NotifyType.User;
            this.isrequesterme = false;
            this.friendId = string.Empty;
            this.groupId = string.Empty;
            this.picuserchanged = false;
            InitializeComponent();
        }

        /// <summary>
        /// Once picuserchanged is set, later calls return at once, so the two panels are never
        /// added twice; the lookups and event hookups at the end are skipped in design mode,
        /// leaving the fields null there.
        /// </summary>
        protected override void InitializeComponent()
        {
            if (this.picuserchanged)
            {
                return;
            }
            this.picuserchanged = true;

            this.Width = 380;
            this.Height = 134;

            // 时间栏
            this.Children.Add(new Panel
            {
                Height = 30,
                Width = 380,
                MarginTop = 0,
                Children =
                {
                    new TextBlock { Name ="lblTime" ,PresenterFor = this, MarginLeft=14,}
                }
            });

            this.Children.Add(new Panel
            {
                Background = "#fff",
                BorderFill = "#e5e9ed",
                BorderThickness = 1f,
                BorderType = BorderType.Normal,
                Height = 94,
                Width = 550,
                MarginTop = 30,
                Children =
                {
                    new Picture{Name="picUser",PresenterFor = this, Cursor =Cursors.Hand, IsAntiAlias = true, Width=62, Height=62, MarginLeft = 10, Stretch=Stretch.Fill,},
                    new TextBlock { Name ="lblWhich" ,PresenterFor = this, MarginLeft = 78, MarginTop=22,FontSize=13, FontStyle=FontStyles.Bold},
                    new TextBlock { Name ="lblMsg" ,PresenterFor = this, Foreground="#969696", FontSize=12, MarginLeft=78, MarginBottom=22, },
                    new Button
                    {
                        Name = "btnAccept",
                        PresenterFor = this,
                        Classes="w200x26_onlytext_radius2",
                        Background="#fff",
                        MarginRight=20,
                        Width=70,
                        Height=26,
                        Content="同意",
                        Cursor=Cursors.Hand,
                        BorderFill="#e5e5e5",
                        BorderThickness=1,
                        BorderType=BorderType.Normal,
                    },
                    new Button
                    {
                        Name = "btnRefuse",
                        PresenterFor = this,
                        Classes="w200x26_onlytext_radius2",
                        Background="#fff",
                        MarginRight=100,
                        Width=70,
                        Height=26,
                        Content="拒绝",
                        BorderFill="#e5e5e5",
                        BorderThickness=1,
                        BorderType=BorderType.Normal,
                    },
                    new TextBlock { Name ="lblTips" ,PresenterFor = this, MarginRight=20,Visibility=Visibility.Hidden,Text="已同意"},
                }
            });

            if (!DesignMode)
            {

                this.lblTime = FindPresenterByName<TextBlock>("lblTime");
                this.lblWhich = FindPresenterByName<TextBlock>("lblWhich");
                this.lblMsg = FindPresenterByName<TextBlock>("lblMsg");
                this.lblTips = FindPresenterByName<TextBlock>("lblTips");
                this.picUser = FindPresenterByName<Picture>("picUser");
                this.picUser.MouseDown += PicUser_MouseDown;
                this.btnRefuse = FindPresenterByName<Button>("btnRefuse");
                this.btnAccept = FindPresenterByName<Button>("btnAccept");
                this.btnAccept.Click += BtnAccept_Click;
                this.btnRefuse.Click += BtnRefuse_Click;
            }
        }

        /// <summary>
        /// Which dialog opens depends on requesttype: User opens FriendRequestWindow for friendId,
        /// Group opens GroupInfoWindow for groupId, and any other value does nothing.
        /// </summary>
        private void PicUser_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.requesttype == TalkBase.NotifyType.User)
            {
                FriendRequestWindow systemUserInfoSetting = new FriendRequestWindow(AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(this.friendId), false);
                systemUserInfoSetting.ShowDialog(null);
            }
            else if (this.requesttype == TalkBase.NotifyType.Group)
            {
                GroupInfoWindow myGroupInfoSetting = new GroupInfoWindow(AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(this.groupId, false));
                myGroupInfoSetting.ShowDialog(null);
            }
        }

        /// <summary>
        /// 处理新好友请求
        /// </summary>
        /// <param name="request">好友请求</param>
        public void ShowFriendRequest(AddFriendRequest request)
        {
            this.requesttype = TalkBase.NotifyType.User;
            // The current account's id is compared with the requester's to learn which side of the
            // request this user is on.
            this.isrequesterme = request.RequesterID == AppServices.GetChatContext().AccountId();

            // friendId always holds the other party: if this account sent the request it is
            // AccepterID, otherwise RequesterID.
            this.friendId = this.isrequesterme ? request.AccepterID : request.RequesterID;

            CydebexUser newFriend = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(this.friendId);
            this.picUser.Source = AvatarCache.GetUserHeadImage(newFriend);

            // GetDateTimeFormats('f') returns the current culture's full date with short time
            // patterns; element 0 is the first of them.
            this.lblTime.Text = request.CreateTime.GetDateTimeFormats('f')[0];
            this.lblWhich.Text = newFriend.DisplayName;
            // Requests this account sent show fixed text, while received ones show the requester's
            // Comment2.
            this.lblMsg.Text = this.isrequesterme ? "您请求加对方为好友" : request.Comment2;

            // The numeric request.State is cast to RequsetType so RefreshTips can choose between
            // buttons and a status text.
            RefreshTips(this.isrequesterme, (RequsetType)request.State);
        }

        /// <summary>
        /// 处理新群请求
        /// </summary>
        /// <param name="request">建群请求</param>
        public void ShowGroupRequest(AddGroupRequest request)
        {
            this.requesttype = TalkBase.NotifyType.Group;
            // groupId is stored here because both the avatar click and the accept and refuse
            // handlers need it later.
            this.groupId = request.GroupID;
            this.isrequesterme = request.RequesterID == AppServices.GetChatContext().AccountId();

            this.friendId = this.isrequesterme ? request.AccepterID : request.RequesterID;

            CydebexGroup grp = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(request.GroupID, false);
            CydebexUser newUserToGroup = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(this.friendId);
            this.picUser.Source = AvatarCache.GetUserHeadImage(newUserToGroup);
            this.lblTime.Text = request.CreateTime.GetDateTimeFormats('f')[0];
            // The group name is appended straight after the fixed text, with no separator.
            this.lblWhich.Text = this.isrequesterme ? "您邀请您加入了群聊" + grp.Name : newUserToGroup.DisplayName + "邀请您加入了群聊" + grp.Name;
            this.lblMsg.Text = this.isrequesterme ? "您邀请对方加入群聊" : request.Comment2;
            RefreshTips(this.isrequesterme, (RequsetType)request.State);
        }

        /// <summary>
        /// 刷新提示，收到的请求未处理则显示按钮，否则隐藏按钮并显示处理状态
        /// </summary>
        /// <param name="isasker"></param>
        /// <param name="rst"></param>
        private void RefreshTips(bool isasker,RequsetType rst)
        {
            // Only a received request that is still N keeps the buttons; the status label is
            // collapsed and nothing else changes.
            if (isasker==false&&rst==RequsetType.N)
            {
                this.lblTips.Visibility = Visibility.Collapsed;
                return;
            }
            // Every other case hides both buttons and shows the status label instead, including N
            // for a request this account sent.
            this.btnRefuse.Visibility = Visibility.Collapsed;
            this.btnAccept.Visibility = Visibility.Collapsed;
            this.lblTips.Visibility = Visibility.Visible;

            switch (rst)
            {
                case RequsetType.N:
                    this.lblTips.Text = "等待处理";
                    break;
                case RequsetType.Y:
                    this.lblTips.Text = "已同意";
                    break;
                case RequsetType.R:
                    this.lblTips.Text = "已拒绝";
                    break;
                // Other state values leave the label's current text unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// 拒绝按钮回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRefuse_Click(object sender, RoutedEventArgs e)
        {
            // For friends the refusal passes an empty catalog name and false; for groups it passes
            // the other party's id, groupId and false.
            if (this.requesttype ==TalkBase.NotifyType.User)
            {
                AppServices.GetChatContext().Session().HandleAddFriendRequest(this.friendId, "",false);
            }
            else if (this.requesttype == TalkBase.NotifyType.Group)
            {
                AppServices.GetChatContext().Session().HandleAddGroupRequest(this.friendId, this.groupId,false);
            }
            // The UI switches to the refused state right after the session call returns, without
            // waiting for any reply in this class.
            ShowStatus(false);
        }

        /// <summary>
        /// 同意按钮回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            if (this.requesttype == TalkBase.NotifyType.User)
            {
                // The accept path also goes through HandleAddFriendRequest; the final flag true marks
                // it as an acceptance, and the new friend goes into the friend list's default catalog.
                AppServices.GetChatContext().Session().HandleAddFriendRequest(this.friendId, "默认分组", true);
            }
            else if (this.requesttype == TalkBase.NotifyType.Group)
            {
                // For groups the acceptance passes the other party's id with groupId and true.
                AppServices.GetChatContext().Session().HandleAddGroupRequest(this.friendId, this.groupId,true);
            }
            ShowStatus(true);
        }

        /// <summary>
        /// 显示已拒绝或已同意
        /// </summary>
        /// <param name="isAccept"></param>
        public void ShowStatus(bool isAccept)
        {
            // ShowStatus is public, so it can also be called from outside the item; it leaves the
            // same end state that RefreshTips gives an answered request.
            if (isAccept)
            {
                this.lblTips.Text = "已同意";
            }
            else
            {
                this.lblTips.Text = "已拒绝";
            }

            this.btnRefuse.Visibility = Visibility.Collapsed;
            this.btnAccept.Visibility = Visibility.Collapsed;
            this.lblTips.Visibility = Visibility.Visible;
        }
    }
}
