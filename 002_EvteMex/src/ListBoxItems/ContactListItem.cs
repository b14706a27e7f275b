/*
 * Builds a 290 by 35 list row with a bound picture and title, a delete glyph raising
 * DeleteContact, and a hover tint when unselected.
 */
using CPF;
using CPF.Controls;
using System;

namespace ListBoxItems
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls.Templates/Stylesheet1.css")]
    internal class ContactListItem : ListBoxItem
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            this.Width = 290;
            this.Height = 35;
            this.Background = "#ffffff";
            this.Children.Add(new global::CPF.Controls.Picture() {IsAntiAlias=true,Width=25,Height=25,MarginLeft=5,Stretch=global::CPF.Controls.Stretch.Fill,
                Bindings = {{"Source","核心头像",null,global::CPF.BindingMode.OneWay,null,null,null,null}}});
            this.Children.Add(new global::CPF.Controls.TextBlock() {MarginLeft=43, MarginTop=10,
        Bindings = {{"Text","房间名称",null,global::CPF.BindingMode.OneWay,null,null,null,null}}});
            this.Children.Add(new global::CPF.Controls.TextBlock() {
                                                                        Name="TextBlockDelete",PresenterFor=this.Parent,Width=20,Height=20,MarginRight=6,
                                                                        FontSize=12,Visibility=global::CPF.Visibility.Visible,Text="\uf014",Commands = { { "Click", "DeleteContact", (Func<UIElement, UIElement>)null, new object[] { this.DataContext } } }});
            Triggers.Add(new global::CPF.Styling.Trigger() { 
                Property = "IsMouseOver", PropertyConditions = (e) => (bool)e && !IsSelected, Setters = { {"Background","#fbfcfd" } }
            });
        }
    }
}
