/*
 * Builds a tree row with a bound avatar and user name, highlighted on hover or selection, whose
 * context menu opens a chat. Its click runs SendMessageMenuItem_Click, then OpenChat, which passes
 * the root window, the chat context and the row's member ID to FriendChatLauncher.
 */
using CPF;
using CPF.Controls;
using CPF.Data;
using ChatStart;
using Client2;
using Contacts;

namespace TreeViewItems
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls.Templates/Stylesheet1.css")]
    internal class UserTreeViewItem : TreeViewItem
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OpenChat(object e)
        {
            MemberItem userBase = DataContext as MemberItem;
            // A null or non-MemberItem data context opens nothing.
            if (userBase == null)
                return;

            FriendChatLauncher.StartChat((Window)Root, AppServices.GetChatContext(), userBase.ID);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            if (DesignMode)
            {
                this.Width = 300;
                this.Background = "#ffffff";
            }
            else
            {
                this.Width =256;
            }
            this.Height = 28;
            this.ContextMenu = new global::CPF.Controls.ContextMenu() {Items = new global::CPF.UIElement[]{new global::CPF.Controls.MenuItem() {Header="发消息",
            Commands = {{"Click",SendMessageMenuItem_Click}}}}};

            this.Children.Add(new global::CPF.Controls.Picture() {MarginLeft=8,Height=20,Width=20,Stretch=Stretch.Fill,Bindings = {{"Source","核心头像",null,global::CPF.BindingMode.OneWay,null,null,null,null}}});
            this.Children.Add(new global::CPF.Controls.TextBlock() {FontSize=14,MarginLeft=34,MarginTop=4,Bindings = {{"Text","核心用户名称",null,global::CPF.BindingMode.OneWay,null,null,null,null}}});
            this.Triggers.Add("IsMouseOver",CPF.Relation.Me,null,new(string,object)[]{("Background","#fbfcfd")});this.Triggers.Add("IsSelected",CPF.Relation.Me,null,new(string,object)[]{("Background","#fbfcfd")});}
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SendMessageMenuItem_Click(CPF.CpfObject e, object g) {
            OpenChat(e);
        }
    }
}
