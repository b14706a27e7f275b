/*
 * Shows a user's profile in a small fixed-size window: avatar, name or comment name, user number,
 * creation date and comment, bound to a MemberItem built from the given CydebexUser. The
 * constructor asks the talk directory whether the user is a friend, and that flag picks both the
 * main button's caption and what clicking it does. The second constructor argument hides the chat
 * button and the comment-editing row. Clicking the name or the edit icon opens a dialog to change
 * the comment name, which is sent to the session and then shown.
 */
using System;
using System.Threading.Tasks;
using PasswordPrompt;
using ChatInfo.Views;
using TalkBase;
using Contacts;
using Resources;
using ChatRecords2;
using EvteMex;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using Imaging;
using Login;
using Client2;
using GroupInfo;
using ChatStart;
using BaseWindows;




namespace FriendRequestDialogs
{

    internal class FriendRequestWindow : FocusingWindow
    {

        #region 字段
        TextBlock txtName;
        TextBlock txtUserNo;
        TextBlock txtCreate;
        Button btnSetFirend;

        Button btn_im;

        MemberItem user;
        TextBox txtComment;
        private Picture imgHead;
        WrapPanel wpnlCommentTools;
        TextBlock lblComment;
        TextBlock lblCommentTip;

        /// <summary>
        /// True when the signed-in user already has this user as a friend; set from IsFriend, not
        /// from any editing state.
        /// </summary>
        bool editComment = false; public FriendRequestWindow(CydebexUser e, bool g = false)
        {
            this.user = new MemberItem(e);
            // Must be set before InitializeComponent, which reads it to choose btn_im's caption.
            editComment = AppServices.GetChatContext().GetTalkDirectory().GetSelf().IsFriend(e.ID);

            this.DataContext = this.user;
            this.InitializeComponent();
            // Runs after InitializeComponent because it uses the controls looked up there.
            SetCommentName(this.user.CommentName);
            useFromStrangeList = g;
            txtCreate.Text = user.CreateTime.ToLongDateString().ToString();

        }

        /// <summary>
        /// When true, OnInitialized hides the chat button and comment tools, and EditComment
        /// returns at once.
        /// </summary>
        bool useFromStrangeList = false;
        #endregion

        #region 重载

        protected override void OnInitialized()
        {

            base.OnInitialized();
            if (useFromStrangeList)
            {

                btn_im.Visibility = Visibility.Collapsed;
                // Takes over the top margins of the hidden rows so the comment label and box move
                // up into the freed space.
                lblCommentTip.MarginTop = lblComment.MarginTop;
                txtComment.MarginTop = wpnlCommentTools.MarginTop;
                lblComment.Visibility = Visibility.Collapsed;
                wpnlCommentTools.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region 控件初始化
        /// <summary>
        /// Guards InitializeComponent so a repeated call builds nothing a second time.
        /// </summary>
        bool __initialized = false;
        protected override void InitializeComponent()
        {
            if (__initialized)
            {

            }
            else
            {
                __initialized = true;


                this.Title = StringDecryptor.GetStringAt(24736);
                this.Width = 410;
                this.Height = 250;
                this.Background = null;
                this.CommandContext = this;
                this.Children.Add(new Panel
                                       {
                                           BorderFill = Color.FromRgb(212, 212, 212),
                                           BorderThickness = new Thickness(1),
                                           BorderType = BorderType.BorderThickness,
                                           ClipToBounds = true
                                           ,
                                           Background = StringDecryptor.GetStringAt(3522)
                                           ,
                                           MarginRight = 0,
                                           Width = StringDecryptor.GetStringAt(3154),
                                           Height = StringDecryptor.GetStringAt(3154)
,
                                           Children =
                                                {
                                                    new Grid //label container

                                                    {
                                                         Height=30,
                                                         Width = StringDecryptor.GetStringAt(3154),
                                                         Background = StringDecryptor.GetStringAt(3166),
                                                          MarginTop=0,
                                                          Children =
                                                          {
                                                              new TextBlock
                                                              {
                                                                   Foreground = Color.White,
                                                                  MarginLeft = 6,
                                                                  Text=StringDecryptor.GetStringAt(24736)
                                                              },
                                                              new Button
                                                              {
                                                                  MarginTop=0,
                                                                  Name =StringDecryptor.GetStringAt(3184)
                                                                  ,
                                                                  PresenterFor = this
                                                                  ,MarginRight = 0
                                                                 ,
                                                                  Classes = StringDecryptor.GetStringAt(3204)
                                                                  ,
                                                                  Width = 28,
                                                                  Height = 28,
                                                                  ToolTip = StringDecryptor.GetStringAt(3224),
                                                                  IsAntiAlias = true
                                                                  , Commands=
                                                                   {
                                                                       {  StringDecryptor.GetStringAt(3232)
                                                                        ,StringDecryptor.GetStringAt(3256)
},
                                                                       {

                                                                        StringDecryptor.GetStringAt(3288)
                                                                       ,StringDecryptor.GetStringAt(3312)
                                                                       },
                                                                       {
 StringDecryptor.GetStringAt(3344)
                                                                        ,
                                                                        StringDecryptor.GetStringAt(3366)
                                                                        }
                                                                   } ,
                                                                  Content=new Picture
                                                                  {
                                                                      Name=StringDecryptor.GetStringAt(3400),
                                                                     PresenterFor = this
                                                              , Width = 20,
                                                                      Height = 20,
                                                                      Source = StringDecryptor.GetStringAt(3428)
                                                                  }

                                                              }
                                                          }
,
                                                          Commands =
                                                          {
                                                        { StringDecryptor.GetStringAt(3344)
                                                        ,new Action<CpfObject, object>(OnTitleMouseDown)}
                                                          }
                                                    },
                                                    new Panel // main panel
                                                    {
                                                         Width = StringDecryptor.GetStringAt(3154),
                                                        Height = 220,
                                                        MarginBottom = 0,
                                                         Background = StringDecryptor.GetStringAt(3522),
                                                         Children =
                                                         {
                                                             new Picture //user head
                                                             {MarginTop = 13
,                                                                 MarginLeft = 28,
                                                                 Width = 100,
                                                                 Height = 100,
                                                                 Bindings =
                                                                 {
                                                                     { StringDecryptor.GetStringAt(11190)
                                                                      ,StringDecryptor.GetStringAt(11206),null,BindingMode.OneWay }
                                                                 }
                                                             },
                                                             new Button
                                                             {
                                                                  Name = StringDecryptor.GetStringAt(24748),
                                                                PresenterFor = this
                                                                  ,Classes= StringDecryptor.GetStringAt(3744)
                                                                 ,MarginLeft = 50,
                                                                   MarginTop = 124,
                                                                  Width = 64,
                                                                  Height = 26,
                                                                  BorderFill = StringDecryptor.GetStringAt(4230),
                                                                  BorderThickness = new Thickness(1, 1, 1, 1),
                                                                  BorderType = BorderType.BorderThickness,
                                                                  Content = StringDecryptor.GetStringAt(21160),
                                                                    Background = StringDecryptor.GetStringAt(3522)
                                                             },
                                                             new TextBlock
                                                             {
                                                                 MarginLeft = 145,
                                                                 MarginTop =13,
                                                                 Text = StringDecryptor.GetStringAt(19782),
                                                                 FontSize = 14
                                                             },
                                                             new TextBlock()
                                                             {
                                                                 MarginBottom = 198,
                                                                 MarginLeft = 195,
                                                                  MarginTop = 13,
                                                                 Text = StringDecryptor.GetStringAt(24768),
                                                                 FontSize = 14,
                                                                 Bindings = {   {StringDecryptor.GetStringAt(11258),StringDecryptor.GetStringAt(11768)
                                                                 , null, BindingMode.OneWay }}
                                                             },
                                                             new TextBlock
                                                             {
                                                                 MarginLeft = 145,
                                                                MarginTop = 40,
                                                                 Text = StringDecryptor.GetStringAt(23468),
                                                                 FontSize = 14
                                                             },
                                                             new TextBlock()
                                                             {
                                                                MarginLeft = 200,
                                                              MarginTop = 40,
                                                                 Text = StringDecryptor.GetStringAt(24784),
                                                                 FontSize = 14
                                                                 ,Bindings = {   {StringDecryptor.GetStringAt(11258),StringDecryptor.GetStringAt(11792) , null, BindingMode.OneWay }}

                                                             },
                                                               new TextBlock
                                                             {
                                                                 MarginBottom = 131,
                                                                 MarginLeft = 145,
                                                                  MarginTop = 70,
                                                                 Text = StringDecryptor.GetStringAt(24794),
                                                                 FontSize = 14
                                                             },
                                                             new TextBlock
                                                             {
                                                                 MarginLeft = 200,
                                                                  MarginTop = 70,
                                                                   FontSize = 14
                                                                   ,Name = StringDecryptor.GetStringAt(24804),
                                                                PresenterFor = this
                                                             },
                                                             new TextBlock
                                                             {
                                                                 MarginLeft = 145,
                                                                 MarginTop = 100,
                                                                  Name = StringDecryptor.GetStringAt(24828)
                                                                  ,PresenterFor = this
                                                                , Text = StringDecryptor.GetStringAt(4154)
                                                                 , FontSize = 14
                                                             },

                                                              new WrapPanel()
                                                             {
                                                                  Name =  StringDecryptor.GetStringAt(24858)
                                                                  ,PresenterFor = this
                                                                   ,MarginLeft = 200
                                                                 , MarginTop = 100
                                                                  ,Width=180
                                                                 ,Height= 24
                                                                  ,Children=
                                                                  {

                                                                      new TextBlock
                                                                      {
                                                                            Name= StringDecryptor.GetStringAt(24886)
                                                                        ,PresenterFor = this
                                                                           ,Text= StringDecryptor.GetStringAt(24910)
                                                                           ,MaxWidth=140
                                                               ,Height=24
                                                               ,FontSize=14
                                                             ,Cursor=Cursors.Hand
                                                                  ,Foreground= StringDecryptor.GetStringAt(24926)
                                                                  ,TextTrimming=TextTrimming.CharacterEllipsis
                                                                          ,Commands = { { StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(OnNameClick)} } ,



                                                                      },  new TextBlock
                                                                      {
                                                                          Name= StringDecryptor.GetStringAt(24950)
                                                                        ,PresenterFor = this
                                                                          ,Text= StringDecryptor.GetStringAt(24910)
                                                                           ,MaxWidth=140
                                                                           ,Height=24
                                                                           ,FontSize=14
                                                          ,Foreground= Color.Black
                                                                  ,TextTrimming=TextTrimming.CharacterEllipsis
                                                                      },
                                                                      new Button
                                                                      { Name= StringDecryptor.GetStringAt(24976)
                                                                  ,PresenterFor = this
                                                                      ,BorderThickness=new Thickness(0, 0, 0, 0)
                                                                       ,BorderType=BorderType.BorderThickness
                                                                       ,Background= Color.Transparent
                                                                       ,MarginLeft=10
                                                                       ,ToolTip= StringDecryptor.GetStringAt(6478)
                                                                   ,Content =new Picture
                                                                   {
                                                                               Width = 18,
                                                                               Height = 18,
                                                                               Stretch=Stretch.Fill,
                                                                               Source = StringDecryptor.GetStringAt(12816),
                                                                  } ,
                                                                       Commands =
                                                                       {
                                                                           { StringDecryptor.GetStringAt(3772), new Action<CpfObject, object>(OnEditCommentClick)} }
                                                                      },

                                                                      }



                                                              },  new TextBlock
                                                             {
                                                                 Name= StringDecryptor.GetStringAt(24996),
                                                                PresenterFor = this,
                                                                 MarginLeft = 145,
                                                                 MarginTop = 129,
                                                                  
                                                                 Text = StringDecryptor.GetStringAt(23646),
                                                                 FontSize = 14
                                                             },
                                                                new TextBox
                                                                {
                                                                   Name= StringDecryptor.GetStringAt(25036)
                                                                   ,PresenterFor = this,
                                                                   Width=180,
                                                                   Height=80,
                                                                   IsReadOnly=true,
                                                                   IsHitTestVisible= false,
                                                                   WordWarp=true,
                                                                   MarginLeft=200,
                                                                   MarginTop=126,
                                                                   BorderFill= StringDecryptor.GetStringAt(3548),
                                                                   BorderThickness=new Thickness(1, 1, 1, 1),
                                                                   BorderType = BorderType.BorderThickness,
                                                                   Bindings =
                                                                   {
                                                                       { StringDecryptor.GetStringAt(11258),StringDecryptor.GetStringAt(11308) ,
                                                                null, BindingMode.OneWay }
                                                                   }

                                                                }
                                                         }
                                                    },
                                                }
                                       });
                LoadStyleFile(string.Format(StringDecryptor.GetStringAt(3794), StringDecryptor.GetStringAt(3834)), false);

                if (!this.DesignMode)
                {
                    imgHead = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
                    txtName = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(24886));
                    txtUserNo = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(24950));
                    txtComment = FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(25036));
                    lblCommentTip = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(24996));
                    lblComment = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(24828));
                    txtCreate = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(24804));
                    btnSetFirend = FindPresenterByName<Button>(StringDecryptor.GetStringAt(24976));
                    wpnlCommentTools = FindPresenterByName<WrapPanel>(StringDecryptor.GetStringAt(24858));
                    btn_im = FindPresenterByName<Button>(StringDecryptor.GetStringAt(24748));
                    btn_im.Content = editComment ? StringDecryptor.GetStringAt(21160) : StringDecryptor.GetStringAt(21264);
                    btn_im.Click += new EventHandler<RoutedEventArgs>(this.btn_im_Click);

                }
            }
        }
        /// <summary>
        /// A friend's chat opens in the main window, which also closes this dialog and any open
        /// detail window, then restores and raises the main window. Anyone else is passed by ID to
        /// FriendChatLauncher.StartChat with this window as owner.
        /// </summary>
        void btn_im_Click(object e, RoutedEventArgs g)
        {
            if (editComment)
            {
                ChatInfoPanel m = new ChatInfoPanel();
                ChatSummary f = m.ToListItem(user);
                LoginWindow.mainWin.OpenUserChat(f, true);
                Close();

                GroupInfoWindow groupInfoWindow = LoginWindow.mainWin.GetCurrentUserProfile().GetSettingsHost().detailWindow;
                if (groupInfoWindow != null)
                {
                    groupInfoWindow.Close();
                }
                LoginWindow.mainWin.WindowState = WindowState.Normal;
                ControlExtensions.ShowTopmost(LoginWindow.mainWin);
            }
            else
            {


                FriendChatLauncher.StartChat(this, AppServices.GetChatContext(), user.ID);

            }
        }
        /// <summary>
        /// A null or empty name shows the plain name row (unless opened from the stranger list) and
        /// hides the comment text and edit button. Any other value shows it in place of the name,
        /// e.g. "Bob" sets txtUserNo to "Bob" and reveals the edit button.
        /// </summary>
        void SetCommentName(string e)
        {
            if (string.IsNullOrEmpty(e))
            {
                if (useFromStrangeList)
                {
                    txtName.Visibility = Visibility.Collapsed;
                }
                else
                {
                    txtName.Visibility = Visibility.Visible;
                }
                txtUserNo.Visibility = Visibility.Collapsed;
                btnSetFirend.Visibility = Visibility.Collapsed;
            }
            else
            {

                txtUserNo.Text = e;
                txtName.Visibility = Visibility.Collapsed;
                txtUserNo.Visibility = Visibility.Visible;
                btnSetFirend.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// edit the comment name of the user 
        /// </summary>
        private async void EditComment()
        {
            if (useFromStrangeList)
            {
                return;
            }
            // Prefills the dialog with the shown comment name, or the display name when none is
            // shown.
            string comment = txtUserNo.Visibility == Visibility.Visible ? txtUserNo.Text : this.user.DisplayName;
            var v = new PasswordDialog(comment);
            var vr = ControlExtensions.ShowDialogCentered(v, this);
            // ConfigureAwait(true) resumes on the UI context, which SetCommentName needs to touch
            // controls; only a true result saves.
            if (Convert.ToBoolean(await vr.ConfigureAwait(true)))
            {

                AppServices.GetChatContext().Session().ChangeUnitCommentName2(this.user.ID, v.CurrentPassword());
                SetCommentName(v.CurrentPassword());
            }

        }

        /// <summary>
        /// close this dialog 
        /// </summary>
        void btn_close_Click()
        {

            this.Close();

        }

        /// <summary>
        /// Swaps the title-bar button's picture between two image sources on hover.
        /// </summary>
        public void TopButtonEnter()
        {

            imgHead.Source = StringDecryptor.GetStringAt(3886);
        }

        public void TopButtonLeave()
        {

            imgHead.Source = StringDecryptor.GetStringAt(3428);
        }
        /// <summary>
        /// Lets the window be dragged by its title strip.
        /// </summary>
        void OnTitleMouseDown(CpfObject e,object g) => this.DragMove();
        void OnNameClick(CpfObject e,object g) => EditComment();
        void OnEditCommentClick(CpfObject e,object g)
        {
            EditComment();
        }
        #endregion



    }
}
