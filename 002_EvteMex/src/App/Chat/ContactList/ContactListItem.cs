/*
 * Shows one contact in a list as a head picture, a name and a signature, each bound to fields of
 * the item's data. After initialization, items tagged "friend" make the signature visible. The
 * current user's own entry then gets a fixed picture and the name "我的电脑", and a contact who is not
 * a friend gets the signature "临时好友".
 */
namespace App.Chat.ContactList {
    using CPF;
    using CPF.Controls;
    using CPF.Design;
    using CPF.Drawing;
    using CPF.Styling;
    using Client2;
    using global::Contacts;

    [DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls.Templates/Stylesheet1.css")]
    class ContactListItem : ListBoxItem {
        /// <summary>
        /// Set to Collapsed in the constructor and read when the signature block is built.
        /// </summary>
        private Visibility InitVisibility;
        protected override void OnInitialized() {
            TextBlock signatureBlock = this.FindPresenterByName<TextBlock>("Signature");
            base.OnInitialized();
            // A hard cast, so an item whose data is not a MemberItem throws.
            MemberItem member = (MemberItem)this.DataContext;

            if (member.Tag == "friend") {
                signatureBlock.Visibility = Visibility.Visible;//如果是好友分组

                if (member.ID == AppServices.GetRapidPassiveEngine().CurrentUserID) {
                    Picture headPicture = this.FindPresenterByName<Picture>("PART_Head");
                    headPicture.Source = "res://EvteMex.Flat.Linux/Resources/Head/QQ.jpg";
                    TextBlock nameBlock = this.FindPresenterByName<TextBlock>("PART_Name");
                    nameBlock.Text = "我的电脑";
                } else {
                    if (!AppServices.GetChatContext().GetTalkDirectory().GetSelf().IsFriend(member.ID)) {
                        TextBlock signatureLabel = this.FindPresenterByName<TextBlock>("Signature");
                        signatureLabel.Text = "临时好友";
                    }
                }
            }
        }

        protected override void InitializeComponent() {
            this.Width = 200;//ListBox列表的宽度
            this.Height = 65; //列表高度
            this.Background = "White"; //白底设置。

            this.Children.Add(
                new Picture {
                    Name = "PART_Head",
                    PresenterFor = this,//专为此类服务
                    IsAntiAlias = true, //抗锯齿
                    Width = 40, Height = 40,//图片本身的宽和高
                    Margin = "8,5,8,5",
                    Stretch = Stretch.Fill,
                    //绑定图片路径。
                    Bindings = { { nameof(Picture.Source), "SourceData" } },
                });//添加图片

            this.Children.Add(
                new TextBlock {
                    Name = "PART_Name",
                    PresenterFor = this,
                    Margin = "60,5,10,35",
                    FontSize = 14,
                    Foreground = "#525252",
                    Bindings = { { nameof(TextBlock.Text), "Name" } },//绑定昵称字段
                    MaxWidth = 180,//昵称最大宽度
                    Height = 14,//显示高度
                    TextTrimming = TextTrimming.CharacterEllipsis//如果超出宽度，字符用...代替
                }
                );//添加好友昵称

            this.Children.Add(
                new TextBlock {
                    Margin = "60,30,8,5",
                    FontSize = 12,
                    Foreground = "#525252",
                    Bindings = { { nameof(TextBlock.Text), "Signature" } },//绑定签名字段
                    MaxWidth = 180,//好友个性签名最大宽度
                    Height = 13,//显示高度
                    TextTrimming = TextTrimming.CharacterEllipsis,//如果超出宽度，字符用...代替
                    Visibility = InitVisibility,
                    Name = "Signature",
                    PresenterFor = this

                });//添加好友个性内容

            this.Triggers.Add(new Trigger { Property = "IsMouseOver", PropertyConditions = IsSelectedTrigger, Setters = { {"Background","#ebf9fd"} } });
            this.Triggers.Add(new Trigger { Property = "IsSelected", TargetRelation = Relation.Me, Setters = { {"Background","#ebf9fd"} } });
        }

        public ContactListItem() {
            this.InitVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Takes the IsMouseOver value and passes only while hovered and not selected.
        /// </summary>
        private bool IsSelectedTrigger(object p) {
            return (bool)p && !this.IsSelected;
        }
    }
}
