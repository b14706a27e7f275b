/*
 * Shows a group's announcement in a small window and lets the group's creator edit and submit it.
 * The constructor loads the current user and the group by ID. InitializeComponent builds the
 * layout and looks up the named controls, which OnInitialized then wires according to whether the
 * user created the group. For the creator, the edit command unlocks the text box, and text changes
 * choose between a disabled save button and the enabled one, which submits through the session and
 * closes. Other users see only a read-only notice row. Callers can read IsEdit and GetAnnounceText
 * after the window closes.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Shapes;
using ESBasic;
using TalkBase;
using Client2;
using Contacts;
using Dialogs3;
using Assets;
using Resources;
using Login;

namespace EvteMex.Flat.Linux.Views
{
    public class EditGroupAnnouce : CPF.Controls.Window
    {
        Picture picTop;
        string announce_1 = "";
        MemberItem user;
        CydebexGroup _group;
        TextBox txtAnnouce;
        Grid grdShow;
        Button btn_Edit;
        Button btn_Cancle;
        Button btn_Save;
        Button btn_Del;

        private bool IsCreater = false;

        string newAnnounce;

        public bool IsEdit { get; set; }

        internal string GetAnnounceText()
        {
            return newAnnounce;
        }

        internal void SetAnnounceText(string value)
        {
            newAnnounce = value;
        }

        public EditGroupAnnouce(string groupID)
        {
            // The window's opening time, formatted as text and shown under the user's name.
            this.announce_1 = DateTime.Now.ToString(StringDecryptor.GetStringAt(1244));

            this.user = new MemberItem(AppServices.GetChatContext().GetTalkDirectory().GetSelf());
            this._group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(groupID, false);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            this.txtAnnouce.TextChanged += txtAnnounce_TextChanged;

            // Releasing the mouse on btn_Del runs the save handler, so btn_Del is the button that
            // actually submits.
            btn_Del.MouseUp += btn_Save_Click;
            // Compares the group's creator ID with the current user's ID; this decides whether the
            // edit button or the notice row is shown.
            IsCreater = _group.CreatorID == user.ID;
            if (IsCreater)
            {
                btn_Edit.Visibility = Visibility.Visible;
            }
            else
            {
                grdShow.Visibility = Visibility.Visible;
            }
        }

        void btn_Save_Click(object sender, MouseButtonEventArgs e)
        {
            // Sends the group's existing name unchanged together with the new text, then records
            // the result for the caller before closing.
            AppServices.GetChatContext().Session().ChangeGroupInfo(this._group.ID, this._group.Name, txtAnnouce.Text);
            this.IsEdit = true;
            this.newAnnounce = txtAnnouce.Text;
            Notifier.ShowMessage(StringDecryptor.GetStringAt(6310));
            LoginWindow.mainWin.Focus();
            base.Close();
        }



        void txtAnnounce_TextChanged(object sender, EventArgs e)
        {
            // Acts only for the creator, and only after the edit command has collapsed btn_Edit.
            if (btn_Edit.Visibility != Visibility.Collapsed||!IsCreater)
            {
                return;
            }
            if (!base.IsInitialized)
            {
                return;
            }
            // Text equal to the trimmed stored announcement shows the disabled save button, so
            // unchanged text cannot be submitted.
            if (txtAnnouce.Text == _group.Announce.Trim())
            {
                btn_Save.Visibility = Visibility.Visible;
                btn_Del.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (btn_Del.Visibility==Visibility.Collapsed)
                {
                    btn_Del.Visibility = Visibility.Visible;
                    btn_Save.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// The fields used by OnInitialized and the handlers are assigned only outside design mode.
        /// </summary>
        protected override void InitializeComponent()
        {
            CommandContext = this;
            this.Title = StringDecryptor.GetStringAt(6326);
            this.Width = 440;
            this.Height = 360;
            this.Background = null;
            this.Children.Add(new Border
            {
                Size = SizeField.Fill,
                BorderThickness = new Thickness(1),
                BorderType = BorderType.BorderStroke,
                BorderFill = StringDecryptor.GetStringAt(5834),
                Background = Color.White,
                Child = new Grid()
                {
                    Size = SizeField.Fill,
                    Children =
                {
                    new Grid(){Height =30,  Width =StringDecryptor.GetStringAt(3154),Background=StringDecryptor.GetStringAt(3166),MarginTop = (0),
                        Children ={
                new TextBlock{Foreground =Color.White,FontSize = 12, Text = StringDecryptor.GetStringAt(6340), MarginLeft = 4,MarginTop=4,},
                new Button
                {
                    MarginTop=0,
                    Name=StringDecryptor.GetStringAt(3184),
                    PresenterFor=this,
                    MarginRight=0,
                    Classes =StringDecryptor.GetStringAt(3204),
                    Width =28,
                    Height = 28,
                    ToolTip =StringDecryptor.GetStringAt(3224),
                    IsAntiAlias=true,
                    Commands=
                    {
                        { StringDecryptor.GetStringAt(3232), StringDecryptor.GetStringAt(3256) },
                        { StringDecryptor.GetStringAt(3288), StringDecryptor.GetStringAt(3312) },
                        { StringDecryptor.GetStringAt(3344), StringDecryptor.GetStringAt(3366) },
                    },
                    Content=new Picture()
                    {
                        Name=StringDecryptor.GetStringAt(3400),
                        PresenterFor=this,
                        Width=20,
                        Height=20,
                        Source=StringDecryptor.GetStringAt(3428)
                    }
                },
                },
                        Commands={

                        { StringDecryptor.GetStringAt(3344), (s,e)=>{base.DragMove();} },
                        } 
                    },
                    new Picture {MarginLeft = (24), MarginTop = (50), Width = (34), Height = (34), Stretch = Stretch.Fill, Source = user.HeadImage},
                    new TextBlock{MarginLeft= (24+40),MarginTop = (50), FontSize = 12, Text = user.Name},
                    new TextBlock{MarginLeft= (24+40),MarginTop = (50+22), Foreground =Color.FromRgb(158,158,158) , FontSize = 11, Text = announce_1},
                    new Border {MarginTop = 50+22+28,MarginLeft=(24+1),Width=390,Height=2,BorderFill=Color.Transparent,  Background =Color.FromRgb(235,235,235) },


                    new TextBox{Name=StringDecryptor.GetStringAt(6350), PresenterFor = this, IsReadOnly = true, MarginTop =(120), MarginLeft =(25), Height = (180), WordWarp = true, HScrollBarVisibility = ScrollBarVisibility.Hidden, Width = 390,FontSize=12,BorderThickness=new Thickness(0), Text =_group.Announce,BorderType=BorderType.BorderStroke},
                    new Grid()
                    {
                        Name=StringDecryptor.GetStringAt(6378), PresenterFor = this,  Visibility = Visibility.Collapsed, MarginTop = (320), Width =StringDecryptor.GetStringAt(3154),  MarginLeft = (0),
                        Children=
                        {
                            new Border {MarginTop = 6,MarginLeft=12,Width=76,Height=2,BorderFill=Color.Transparent,  Background =Color.FromRgb(236,236,236) },
                            new TextBlock{MarginLeft=90, Text =StringDecryptor.GetStringAt(6416),Foreground=Color.FromRgb(153,153,153),FontSize=10} ,
                            new Border {MarginTop = 6,MarginRight=12,Width=76,Height=2,BorderFill=Color.Transparent,  Background =Color.FromRgb(236,236,236) },
                        }
                    },
                    new Button{Name=StringDecryptor.GetStringAt(6440), PresenterFor = this, Visibility =  Visibility.Collapsed,  Width = (112), Height = (32),MarginBottom=18, Content = StringDecryptor.GetStringAt(6478),Foreground=Color.White,Classes =StringDecryptor.GetStringAt(4594),
                        Commands={
                            {StringDecryptor.GetStringAt(5248), (s,e)=>{
                                this.txtAnnouce.IsReadOnly = false;
                                btn_Save.Visibility = Visibility.Visible;
                                btn_Cancle.Visibility = Visibility.Visible;
                                btn_Edit.Visibility = Visibility.Collapsed;
                                this.txtAnnouce.Focus();
                            }},
                         }
                    },
                    new Button{Name=StringDecryptor.GetStringAt(6486), PresenterFor = this, Visibility =  Visibility.Collapsed,  Width = (112), Height = (32), MarginRight =105, MarginBottom = (18), Content =StringDecryptor.GetStringAt(6514),IsEnabled=false,FontSize=13,Cursor=Cursors.No,BorderFill=Color.Transparent,Foreground=Color.White,Background=Color.FromRgb(100,149,237)},
                    new Button{Name=StringDecryptor.GetStringAt(6522), PresenterFor = this, Visibility =  Visibility.Collapsed, Classes =StringDecryptor.GetStringAt(4594),  Width = (112), Height = (32), MarginRight = 105,MarginBottom=18,Content =StringDecryptor.GetStringAt(6514), FontSize = 13,Foreground=Color.White,},
                    new Button{Name=StringDecryptor.GetStringAt(6550), PresenterFor = this,Visibility=Visibility.Collapsed, Classes =StringDecryptor.GetStringAt(3744),  Width = 112, Height = (32),  MarginLeft = (105), MarginBottom = 18,Content =StringDecryptor.GetStringAt(1718), FontSize = 13, Foreground=Color.White,Commands={ {StringDecryptor.GetStringAt(5248),(s,e)=>{ base.Close();}  }}},
                } }});

            this.LoadStyleFile(StringDecryptor.GetStringAt(5906), false);
            if (!DesignMode)
            {
                this.Icon = AvatarCache.GetStatusIconSheet();
                this.picTop = this.FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
                this.txtAnnouce = this.FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(6350));
                this.grdShow = this.FindPresenterByName<Grid>(StringDecryptor.GetStringAt(6378));
                this.btn_Edit = this.FindPresenterByName<Button>(StringDecryptor.GetStringAt(6440));
                this.btn_Save = this.FindPresenterByName<Button>(StringDecryptor.GetStringAt(6486));
                this.btn_Del = this.FindPresenterByName<Button>(StringDecryptor.GetStringAt(6522));
                this.btn_Cancle = this.FindPresenterByName<Button>(StringDecryptor.GetStringAt(6550));
            }
        }

        void btn_close_Click()
        {
            base.Close();
        }

        public void TopButtonEnter()
        {
            // Swaps the top button's image on hover; TopButtonLeave restores the original image.
            picTop.Source = StringDecryptor.GetStringAt(3886);
        }

        public void TopButtonLeave()
        {
            picTop.Source = StringDecryptor.GetStringAt(3428);
        }
    }
}
