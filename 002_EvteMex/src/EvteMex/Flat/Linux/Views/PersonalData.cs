/*
 * Shows a small borderless card for one member, with name, ID, phone, organization, avatar and one
 * action icon in the corner. The constructor gathers the data that InitializeComponent later binds
 * into the layout: user, org and the add_* fields. The action icon swaps images on hover, press
 * and leave. Clicking it opens a chat, reusing the existing conversation for a friend or the
 * current user. Losing focus or acting clears the main window's user-info popup and closes the
 * card.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using TalkBase;
using Assets;
using ChatInfo.Views;
using ChatRecords2;
using ChatStart;
using Client2;
using HeadImageSelection;
using Login;
using Contacts;
using AccountServices;

namespace EvteMex.Flat.Linux.Views
{
    // 个人信息窗口
    public class PersonalData : CPF.Controls.Window
    {
        private CPF.Controls.Picture headImage;
        private CPF.Controls.Picture iv_addblack;
        private String time;
        private MemberItem user;
        private String org;
        private Boolean isFried;
        private Boolean isMe;
        private string add_image;
        private string add_image_hover;
        private string add_image_down;
        private string add_text;

        internal PersonalData(MemberItem member)
        {
            this.LostFocus += talk_personaldata_LostFocus;
            this.user = member;
            time = System.DateTime.Now.ToString("yyyyMMdd");
            org = AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetOrgFullName(member.OrgID);//转换成单位全称
            // Writes the queried text into the passed-in MemberItem, so the caller's object
            // carries the new Phone too.
            user.Phone = ApiClient.GetInstance().QueryText(user.ID);
            isFried = AppServices.GetChatContext().GetTalkDirectory().GetSelf().IsFriend(member.ID);
            isMe = (member.ID == AppServices.GetRapidPassiveEngine().CurrentUserID);
            // Friends and the current user get the remove icon set and tooltip, and everyone else
            // gets the blacklist set; these fields drive the tooltip and all three pointer states
            // of the action icon.
            if (isFried || isMe)
            {
                add_image = "x-remove.png";
                add_image_hover = "x-remove-hover.png";
                add_image_down = "x-remove-down.png";
                add_text = "删除好友";
            }
            else
            {
                add_image = "btn_personal_add_black.png";
                add_image_hover = "btn_personal_add_black_hover.png";
                add_image_down = "btn_personal_add_black_press.png";
                add_text = "添加黑名单";
            }
            
        }

        /// <summary>
        /// Clears the main window's popup reference before closing, the same cleanup addOrRemove
        /// does at its end.
        /// </summary>
        private void talk_personaldata_LostFocus(object e, RoutedEventArgs g)
        {
            LoginWindow.mainWin.SetUserInfoPopup(null);
            this.Close();
        }
        protected override void InitializeComponent()
        {
            this.CommandContext = this;
            this.Title = "个人信息";

            this.Width = 298;
            this.Height = 236;
                
            this.Background = null;
            this.Children.Add(new Border
            {
                Size = SizeField.Fill,
                BorderFill = Color.Transparent,
                Background = Color.White,
                CornerRadius = "8",
                Child = new CPF.Controls.Grid
                {
                    Size = SizeField.Fill,
                    Children =
                    {
                        new WrapPanel{
                            MarginTop=0,
                            MarginLeft=0,
                            Width=298,
                            Children ={
                                new TextBlock{
                                  FontFamily="MicrosoftYaHei",
                                    FontSize=16,
                                    Text = this.user.DisplayName,
                                    MarginLeft=32,
                                    MarginTop = 36,
                                    MaxWidth=120,
                                    Height=16,
                                    TextTrimming = TextTrimming.CharacterEllipsis
                                },
                                new Picture{
                                    IsAntiAlias=true,
                                    Width=16,
                                    Height=16,
                                    MarginLeft = 20,
                                    MarginTop = 39,
                                    Source = "/Flat/EvteMex.Flat.Linux/Resources/btn_avatar_me.png",
                                    Stretch=Stretch.Fill
                                }
                            }
                        },
                        
                        new TextBlock{
                            FontFamily="MicrosoftYaHei",
                            FontSize=14,
                            Text="工号:",
                            MarginLeft=32,
                            MarginTop=67,
                            Foreground= Color.FromRgb(153, 153, 153)
                        },
                        new TextBlock{
                            FontFamily="MicrosoftYaHei",
                            FontSize=14,
                            Text=this.user.ID,
                            MarginLeft=86,
                            MarginTop = 67,
                            Foreground=Color.FromRgb(153,153,153)
                        },
                        new Border{
                            Width=62,
                            Height=62,
                            MarginTop=32,
                            MarginRight=32,
                            BorderFill=Color.Transparent,
                            CornerRadius = "8",
                            Child=
                                new Picture(){
                                    Size=SizeField.Fill,
                                    Stretch= CPF.Controls.Stretch.Fill,
                                    Source=this.user.HeadImage,
                                    Cursor=Cursors.Hand
                                }.AddCommand("PointerPressed", (f, g) =>{
                                    HeadImageWindow _f = new HeadImageWindow();
                                    _f.ShowDialog((Window)this.Root);
                                })
                        },
                        new Border{
                            Width=232,
                            Height=2,
                            MarginLeft=32,
                            MarginTop=118,
                            Background=Color.FromRgb(244,244,244),
                            BorderFill=Color.Transparent
                        },
                        new TextBlock{
                           Foreground=Color.FromRgb(153, 153, 153),
                            FontSize=12,
                            Text="手机:",
                            MarginLeft=32,
                            MarginTop=140,
                        },
                        new TextBlock{
                            FontSize=12,
                            Text=this.user.Phone,
                            MarginLeft=86,
                            MarginTop=140
                            
                        },
                        new TextBlock{
                            Foreground=Color.FromRgb(153, 153, 153),
                            FontSize=12,
                            Text="单位:",
                            MarginLeft=32,
                            MarginTop=168
                        },
                        new TextBlock{
                            FontSize=12,
                            Text=org,
                            MarginLeft=86,
                            MarginTop=168,
                            Height=16,
                            Width=150,
                            TextTrimming = TextTrimming.CharacterEllipsis
                        },
                        new Picture{
                            ToolTip=this.add_text,
                            IsAntiAlias=true,
                            Name = "talk_personaldata_add",
                            PresenterFor = this,
                            Width=24,
                            Height=24,
                            MarginBottom=26,
                            Cursor=Cursors.Hand,
                            MarginRight=30,
                            Source="/Flat/EvteMex.Flat.Linux/Resources/" + this.add_image,
                            Stretch=CPF.Controls.Stretch.Fill
                        }.AddCommand("PointerPressed", (f, g) =>
                        {
                            addOrRemove();
                        })
                    }
                }
            });

            LoadStyleFile("/Flat/EvteMex.Flat.Linux/Themes/PersonalDataWindow.axaml");

            if (!DesignMode)
            {
                this.Icon = AvatarCache.GetStatusIconSheet();
                this.headImage = this.FindPresenterByName<CPF.Controls.Picture>("img_close");
                this.iv_addblack = this.FindPresenterByName<CPF.Controls.Picture>("talk_personaldata_add");
                this.iv_addblack.MouseEnter += IvAddblack_PointerEnter;
                this.iv_addblack.MouseLeave += IvAddblack_PointerLeave;
                this.iv_addblack.MouseDown += IvAddblack_PointerDown;                
            }
        }

        private void IvAddblack_PointerDown(object sender, CPF.Input.MouseButtonEventArgs e)
        {
            this.iv_addblack.Source = "/Flat/EvteMex.Flat.Linux/Resources/" + add_image_down;
        }

        private void IvAddblack_PointerLeave(object sender, CPF.Input.MouseEventArgs e)
        {
            this.iv_addblack.Source = "/Flat/EvteMex.Flat.Linux/Resources/" + add_image;
        }

        private void IvAddblack_PointerEnter(object sender, CPF.Input.MouseEventArgs e)
        {
            this.iv_addblack.Source = "/Flat/EvteMex.Flat.Linux/Resources/" + add_image_hover;
        }

        private void addOrRemove()
        {
            if (this.isFried || this.isMe)
            {
                ChatInfoPanel panel = new ChatInfoPanel();
                ChatSummary recent = panel.ToListItem(this.user);
                ChatRecordPage item = panel.GetChatRecordPage2(this.user);
                // Only the first record of the page feeds the summary; a null page or empty
                // Content leaves LastWords as ToListItem built it.
                if (item != null && item.Content.Count > 0)
                {
                    ChatMessageRecord content = item.Content[0];
                    if (content.ChatMessageType == 0)
                    {
                        recent.LastWords = content.ContentString;
                    }
                    // Types 1 and 3 both show the fixed label instead of message text; any other
                    // type keeps the existing LastWords.
                    if (content.ChatMessageType == 1)
                    {
                        recent.LastWords = "图片";
                    }
                    if (content.ChatMessageType == 3)
                    {
                        recent.LastWords = "图片"; 
                    }
                }
                // An empty speak time falls back to the current clock time, for example "14:05".
                if (String.IsNullOrEmpty(recent.SpeakTime))
                {
                    recent.SpeakTime = System.DateTime.Now.ToString("HH:mm");
                }
                LoginWindow.mainWin.OpenUserChat(recent, true);
            }
            else
            {
                FriendChatLauncher.StartChat(LoginWindow.mainWin, AppServices.GetChatContext(), user.ID);
            }
            LoginWindow.mainWin.SetUserInfoPopup(null);
            this.Close();
        }
    }
}
