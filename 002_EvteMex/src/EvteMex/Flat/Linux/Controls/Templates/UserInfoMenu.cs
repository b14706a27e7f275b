/*
 * Shows one member's profile card as a context menu: name, account, phone, head image,
 * organization and position, plus an edit icon and a "more" icon. The constructor finds out
 * whether the member is a friend or the current user and looks up the organization name. That
 * result picks the edit icon's image set and decides what its click does. InitializeComponent
 * builds the layout and, outside design mode, looks up the named parts and attaches hover and
 * press handlers. OnInitialized then changes those parts depending on the user and the
 * configuration.
 */
using System;

using CPF;
using CPF.Controls;
using EvteMex.Flat.Linux.Views;
using CPF.Input;
using TalkBase;
using Contacts;
using Client2;
using ChatRegistry;
using ChatStart;
using Login;
using HeadImageSelection;
using Configuration;
using Drawing = CPF.Drawing;

namespace EvteMex.Flat.Linux.Controls.Templates
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    public class UserInfoMenu : ContextMenu
    {
        private Border imgBG;
        private Picture imgEdit;
        private Picture imgMore;
        private Picture imgIcon;
        string time;
        MemberItem user;
        string orgFullName;
        bool isFriend = false;
        bool isMe = false;
        string normalResoure;
        string highLightResource;
        string editHighLightResource;
        string editToolTip;
        Grid orgInfo_;

        /// <summary>
        /// The fields set here feed the template and the click handlers. The layout reads
        /// orgFullName and the icon file names, and DelClick branches on isFriend and isMe.
        /// </summary>
        internal UserInfoMenu(MemberItem member)
        {
            try
            {
                user = member;
                time = DateTime.Now.ToString("yyyy-MM-dd");
                orgFullName = AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetOrgFullName(user.OrgID);
                member.Phone = member.Phone;

                isFriend = AppServices.GetChatContext().GetTalkDirectory().GetSelf().IsFriend(member.ID);
                isMe = member.ID == AppServices.GetRapidPassiveEngine().CurrentUserID;

                // Friends and the current user get the edit icon set, and everyone else gets the
                // plain set. editToolTip is the same in both branches.
                if (isFriend || isMe) 
                {
                    normalResoure = "editunormal.png";
                    highLightResource = "edit.png";
                    editHighLightResource = "editNo.png";
                    editToolTip = "editnormal.png";
                }
                else 
                {
                    normalResoure = "unormal.png";
                    highLightResource = "normal.png";
                    editHighLightResource = "No.png";
                    editToolTip = "editnormal.png";
                }
            }
            catch (Exception e) 
            {

            }
        }


        /// <summary>
        /// Relies on the presenters that InitializeComponent looked up. For anyone but the current
        /// user, the head image loses its hand cursor and ignores hit testing. When organizations
        /// are disabled, the org grid collapses and the height drops from 236 to 200.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            if (!isMe) 
            {
                imgIcon.Cursor = Cursors.Default;
                imgIcon.IsHitTestVisible = false;
            }
            if (!AppConfiguration.Options.OrgEnabled) 
            {
                orgInfo_.Visibility = Visibility.Collapsed;
                this.Height = 200;
            }
        }
        /// <summary>
        /// Click commands on the edit and more icons go to DelClick and ForwardMsgClick. The named
        /// presenters are looked up again so the mouse handlers and OnInitialized can change them.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.CommandContext = this;
            this.Width = 298;
            this.Height = 236;
            this.Background = Drawing.Color.Transparent;
            var __templateResult1 = this.Children;
            var __templateResult2 = new Border() {
            Size = SizeField.Fill, Background = Drawing.Color.White, IsAntiAlias = true, ShadowColor = Drawing.Color.FromRgb(238, 238, 238), BorderThickness = new Thickness(1), BorderFill = Drawing.Color.FromRgb(238, 238, 238), BorderType = BorderType.BoxShadow};
            var __templateResult3 = __templateResult2;
            var __templateResult4 = new Grid() {
            Size = SizeField.Fill};
            var __templateResult5 = ((Panel)__templateResult4).Children;
            var __templateResult6 = new WrapPanel() {
            MarginTop = 0 , MarginLeft = 0 , Width = 164 ,  };
            var __templateResult7 = ((Panel)__templateResult6).Children;
            __templateResult7.Add<TextBlock>(new TextBlock() {
            FontFamily = "黑体",
             FontSize = 16 ,
            Text = user.DisplayName,
             MarginLeft = 32 ,
             MarginTop = 36 ,
             MaxWidth = 120 ,
             Height = 16 ,
            TextTrimming = Drawing.TextTrimming.WordEllipsis});
            __templateResult7.Add<Picture>(new Picture() {
            IsAntiAlias = true, Width = 16, Height = 16, MarginLeft = 20 , MarginTop = 39 ,  Source = "EvteMex.Flat.Linux/Resource/iconuser1.png", Stretch = Stretch.Uniform});
            __templateResult5.Add<WrapPanel>(__templateResult6);
            __templateResult5.Add<TextBlock>(new TextBlock() {
            FontFamily = "黑体",
             FontSize = 14 ,
            Text = "帐号:" ,
             MarginLeft = 32 ,
             MarginTop = 67 , Foreground = Drawing.Color.FromRgb(153, 153, 153)});
            __templateResult5.Add<TextBlock>(new TextBlock() {
            FontFamily = "黑体",
             FontSize = 14 ,
             MarginLeft = 86 ,
             MarginTop = 67 , Foreground = Drawing.Color.FromRgb(153, 153, 153),  Text = user.ID});
            __templateResult5.Add<TextBlock>(new TextBlock() {
            FontFamily = "黑体",
             FontSize = 14 ,
            Text = "电话:" ,
             MarginLeft = 32 ,
             MarginTop = 90 , Foreground = Drawing.Color.FromRgb(153, 153, 153)});
            __templateResult5.Add<TextBlock>(new TextBlock() {
            FontFamily = "黑体",
             FontSize = 14 ,
             MarginLeft = 86 ,
             MarginTop = 90 , Foreground = Drawing.Color.FromRgb(153, 153, 153),  Text = user.Phone});
            __templateResult5.Add<Border>(new Border() {
            Name = "imgBG",
            PresenterFor = this,
            Width = 62, Height = 62, MarginTop = 32 , MarginRight = 32 , BorderFill = Drawing.Color.Transparent,  CornerRadius = 4,  Child = new Picture(){
            Name = "imgIcon",
            PresenterFor = this,
            Size = SizeField.Fill,
            Stretch = Stretch.Uniform,
            Source = user.HeadImage,
            Cursor = Cursors.Hand}});
            __templateResult5.Add<Border>(new Border() {
            Width = 232, Height = 2, MarginLeft = 32 , MarginTop = 118 ,
            Background = Drawing.Color.FromRgb(244, 244, 244),BorderFill = Drawing.Color.Transparent});
            var __templateResult8 = new Grid() {
            MarginLeft = 0 ,MarginTop = 120 ,Name = "orgInfo",
            PresenterFor = this};
            var __templateResult9 = ((Panel)__templateResult8).Children;
            __templateResult9.Add<TextBlock>(new TextBlock() {
            Foreground = Drawing.Color.FromRgb(153, 153, 153),
             FontSize = 12 ,
             MarginLeft = 32 ,
            Text = "所属组织:"});
            __templateResult9.Add<TextBlock>(new TextBlock() {
             FontSize = 12 ,
             MarginLeft = 86 ,  Text = orgFullName});
            __templateResult9.Add<TextBlock>(new TextBlock() {
            Foreground = Drawing.Color.FromRgb(153, 153, 153),
             FontSize = 12 ,
             MarginLeft = 32 ,
             MarginTop = 48 ,
            Text = "职位:"});
            __templateResult9.Add<TextBlock>(new TextBlock() {
             FontSize = 12 ,
             MarginLeft = 86 ,
             MarginTop = 48 ,
             Height = 16 ,
             Width = 150 ,
            TextTrimming = Drawing.TextTrimming.WordEllipsis,  Text = user.Position});
            __templateResult5.Add<Grid>(__templateResult8);
            var __templateResult10 = new Picture() {
            ToolTip = editToolTip,
            IsAntiAlias = true,
            Name = "imgEdit",
            PresenterFor = this,
            Width = 24, Height = 24, MarginBottom = 26 , Cursor = Cursors.Hand, MarginRight = 30 ,  Source = "EvteMex.Flat.Linux/Resource/" + normalResoure, Stretch = Stretch.Uniform};
            __templateResult10.Commands.Add("Click", new Action<CpfObject, object>(DelClick));
            __templateResult5.Add<Picture>(__templateResult10);
            var __templateResult11 = new Picture() {
            ToolTip = "更多",
            IsAntiAlias = true,
            Name = "imgMore",
            PresenterFor = this,
            Width = 24, Height = 24, MarginBottom = 26 , Cursor = Cursors.Hand, MarginRight = 80 ,  Source = "EvteMex.Flat.Linux/Resource/more.png", Stretch = Stretch.Uniform};
            __templateResult11.Commands.Add("Click", new Action<CpfObject, object>(ForwardMsgClick));
            __templateResult5.Add<Picture>(__templateResult11);
            __templateResult3.Child = __templateResult4;
            __templateResult1.Add<Border>(__templateResult2);
            if(!DesignMode)
            {
                imgEdit = FindPresenterByName<Picture>("imgEdit");
                imgMore = FindPresenterByName<Picture>("imgMore");
                imgIcon = FindPresenterByName<Picture>("imgIcon");
                imgBG = FindPresenterByName<Border>("imgBG");
                orgInfo_ = FindPresenterByName<Grid>("orgInfo");
                imgEdit.MouseEnter += ImgEdit_MouseEnter;
                imgEdit.MouseLeave += ImgEdit_MouseLeave;
                imgEdit.MouseDown += ImgEdit_MouseDown;
                imgMore.MouseEnter += ImgMore_MouseEnter;
                imgMore.MouseLeave += ImgMore_MouseLeave;
                imgMore.MouseDown += ImgMore_MouseDown;
                imgBG.MouseDown += ImgBg_MouseDown;
            }
        }

        /// <summary>
        /// Only the current user can open the head image window. This compares against the live
        /// current user ID rather than the stored isMe.
        /// </summary>
        private void ImgBg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (user.ID == AppServices.GetRapidPassiveEngine().CurrentUserID) 
            {
                HeadImageWindow changeImg = new HeadImageWindow();
                changeImg.Show();
            }
        }
        /// <summary>
        /// Pressing shows editHighLightResource, entering shows highLightResource, and leaving
        /// restores normalResoure. All three are file names in the same resource folder, chosen in
        /// the constructor.
        /// </summary>
        private void ImgEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            imgEdit.Source = "EvteMex.Flat.Linux/Resource/" + editHighLightResource;
         
        }

        private void ImgEdit_MouseLeave(object sender, MouseEventArgs e)
        {
            imgEdit.Source = "EvteMex.Flat.Linux/Resource/" + normalResoure;
        }

        private void ImgEdit_MouseEnter(object sender, MouseEventArgs e)
        {
            imgEdit.Source = "EvteMex.Flat.Linux/Resource/" + highLightResource;
        }

        /// <summary>
        /// The same three-state image swap as the edit icon, but with fixed file names.
        /// </summary>
        private void ImgMore_MouseDown(object sender, MouseButtonEventArgs e)
        {
            imgMore.Source = "EvteMex.Flat.Linux/Resource/" + "moreHighligh.png";
        }
        private void ImgMore_MouseLeave(object sender, MouseEventArgs e)
        {
            imgMore.Source = "EvteMex.Flat.Linux/Resource/" + "more.png";
        }
        private void ImgMore_MouseEnter(object sender, MouseEventArgs e)
        {
            imgMore.Source = "EvteMex.Flat.Linux/Resource/" + "moreEnter.png";
        }

        /// <summary>
        /// Opens the forward dialog aimed at this member's ID. It is reached through the more
        /// icon's Click command.
        /// </summary>
        private void ForwardMsgClick()
        {
            ForwardMsg sendFileView = new ForwardMsg(user.ID,true,null);
            sendFileView.ShowDialog(null);
        }

        /// <summary>
        /// Friends and self refresh their chat summary; anyone else starts a new chat. Either way
        /// the menu closes and the main window lets go of it, so the next click opens a new one.
        /// </summary>
        private void DelClick()
        {
            if (isFriend || isMe)
            {
                ChatSessionCache.RefreshChatSummary(user);
            }
            else 
            {
                FriendChatLauncher.StartChat(LoginWindow.mainWin, AppServices.GetChatContext(), user.ID);
            }
          
            this.IsOpen = false;
            LoginWindow.mainWin.SetUserInfoPopup(null);
        }
        /// <summary>
        /// Matches the Action&lt;CpfObject, object&gt; command signature; both arguments are
        /// ignored.
        /// </summary>
        private void DelClick(CpfObject e, object g)
        {
            DelClick();
        }

        /// <summary>
        /// The same adapter as above, for the more icon's command.
        /// </summary>
        private void ForwardMsgClick(CpfObject e, object g)
        {
            ForwardMsgClick();
        }
    }
}
