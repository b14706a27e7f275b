/*
 * Lays out a member row whose button forwards mouse-down to the group creator's remove-member
 * handler.
 */
using CPF;
using CPF.Controls;
using Login;
using EvteMex.Flat.Linux.Views;
using Contacts;

namespace EvteMex.Flat.Linux
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    class CreateGroupListBoxItem : ListBoxItem
    {

        protected override void InitializeComponent()
        {
            this.IsAntiAlias = true;
            var createGroup = LoginWindow.mainWin.GetGroupCreator();
            this.CommandContext = createGroup;
            this.Width = 268;
            this.Height =62;
            this.Background = "#1E1E1EFF";
            this.Children.Add(new Picture { MarginTop = 13, MarginLeft = 26, Height = 34, Width = 34,Stretch=Stretch.Fill, Bindings = { { nameof(Picture.Source), nameof(MemberItem.HeadImage), null, BindingMode.OneWay } } });
            this.Children.Add(new TextBlock { MarginLeft = 72, MarginTop = 20, Bindings = { { nameof(TextBlock.Text), nameof(MemberItem.Name), null, BindingMode.OneWay } } });
            this.Children.Add(new Button { IsAntiAlias = true, Width = 18, Height = 18, MarginRight = 6, CornerRadius = "9", Visibility = Visibility.Visible, Classes = "Windows", Content = "确定", FontSize = 11, Bindings = { { nameof(Button.Visibility), "IsSelected", null, BindingMode.OneWay }, { nameof(Button.Tag), nameof(MemberItem.ID) } }, Cursor = Cursors.Hand, FontFamily = "微软雅黑", Commands = { { nameof(MouseDown),delegate(CpfObject sender,object e){
                        createGroup.OnRemoveMemberClick(sender, (CPF.Input.MouseEventArgs)e);
                      
                    } } } });



        }


    }
}
