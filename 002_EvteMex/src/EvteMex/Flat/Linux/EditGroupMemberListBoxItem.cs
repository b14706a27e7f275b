/*
 * Lays out a member row whose selection-bound text forwards mouse-down to the EditGroupMember
 * command context.
 */
using CPF;
using CPF.Controls;
using CPF.Shapes;
using EvteMex.Flat.Linux.Views;
using Contacts;
namespace EvteMex.Flat.Linux
{
    [CPF.Design.DesignerLoadStyle("res://EvteMexFlat/Stylesheet1.css")]
    class EditGroupMemberListBoxItem : ListBoxItem
    {

        protected override void InitializeComponent()
        {
            var editGroupMember = (EditGroupMember)this.CommandContext;
            this.Width = 268;
            this.Height = 62;
            this.Background = "#1E1E1EFF";
            this.Children.Add(new Picture { MarginTop = 13, MarginLeft = 26, Height = 34, Width = 34, Stretch = Stretch.Fill, Bindings = { { nameof(Picture.Source), nameof(MemberItem.HeadImage), null, BindingMode.OneWay } } });
            this.Children.Add(new TextBlock { MarginLeft = 72, MarginTop = 20, MaxWidth = 150, Height = 15, TextTrimming = CPF.Drawing.TextTrimming.CharacterEllipsis, Bindings = { { nameof(TextBlock.Text), nameof(MemberItem.Name), null, BindingMode.OneWay } } });
            this.Children.Add(new TextBlock { IsAntiAlias = true, Width = 18, Height = 18, MarginRight = 6,Visibility=Visibility.Visible, Text = "加入", FontSize = 12, Bindings = { { nameof(TextBlock.Visibility), "IsSelected", null, BindingMode.OneWay }, { nameof(TextBlock.Tag), nameof(MemberItem.ID) } }, Cursor = Cursors.Hand, FontFamily = "微软雅黑", Commands = { { nameof(MouseDown),delegate(CpfObject sender,object e){
                   
                    editGroupMember.OnRemoveMemberMouseDown(sender, (CPF.Input.MouseEventArgs)e);
                      
                    
                    } } } });



        }


    }
}
