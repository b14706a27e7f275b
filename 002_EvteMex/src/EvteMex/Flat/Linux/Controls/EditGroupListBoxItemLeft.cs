/*
 * Lays out a member row with an avatar, a trimmed name and a marker picture, and keeps that
 * picture in the leader field. If the row's MemberItem ID equals the creator id of the enclosing
 * EditGroupMember, the marker is hidden and the row is disabled.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using EvteMex.Flat.Linux.Views;
using Contacts;
namespace EvteMex.Flat.Linux.Controls
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    /// <summary>
    /// 群成员编辑界面   列表单项
    /// </summary>
    public  class EditGroupListBoxItemLeft : ListBoxItem
    {
        Picture leader;
        EditGroupMember editGroupMember;
        protected override void InitializeComponent()
        {
            editGroupMember = Root as EditGroupMember;
            this.IsAntiAlias = true;
            if (this.DesignMode == true)
            {
                this.Width = 267f;
                this.Background = "#1E1E1EFF";
            }
            else
            {
                this.Width = 267f;
            }
            this.Height = 62f;
            this.Children.Add(new WrapPanel { IsAntiAlias = true, Size = SizeField.Fill, Children = { new Picture { MarginTop = 13, MarginLeft = 26, Height = 34, Width = 34, Stretch = Stretch.Fill, Bindings = { { nameof(Picture.Source), nameof(MemberItem.HeadImage), null, BindingMode.OneWay } } } ,new Grid { IsAntiAlias=true, Width=206f, Children= {
                           
                            new TextBlock { FontSize=14f, MarginLeft = 4, MarginTop = 10, Text="awaaaaaa", Bindings = { { nameof(TextBlock.Text), nameof(MemberItem.Name), null, BindingMode.OneWay } }, MaxWidth = 150, Height = 15, TextTrimming = CPF.Drawing.TextTrimming.CharacterEllipsis } ,
                            new Picture { IsAntiAlias=true,Name="homeowner",PresenterFor=this, Width = 22, Height = 22, Stretch = Stretch.Fill,MarginTop=10.0f,MarginRight=20.0f, Source="/Resources/无对话窗口.png" }


                        } } } });
            this.leader = this.FindPresenterByName<Picture>("homeowner");
            this.Triggers.Add("HomeEvent",Relation.Me,null,("Source", "/img/三角.png"));
            this.Triggers.Add("IsSelected", Relation.Me, null, ("Source", "/img/三角2.png"));
           
            if (this.editGroupMember != null)
            {
                MemberItem memberItem = this.DataContext as MemberItem;
                if (editGroupMember.GetCreatorId() == memberItem.ID&&this.leader!=null)
                {

                    this.leader.Visibility = Visibility.Collapsed;
                    this.IsEnabled = false;
                }
            }

        }
        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue, PropertyMetadataAttribute propertyMetadata)
        {
            base.OnPropertyChanged(propertyName, oldValue, newValue, propertyMetadata);
            // Each selection change swaps the marker's image source, switching it back when the
            // row is deselected.
            if (propertyName == "IsSelected")
            {
                if (this.IsSelected)
                {
                    this.leader.Source ="/img/三角2.png";
                }
                else
                {
                    this.leader.Source = "/Resources/无对话窗口.png";
                }
            }

            


        }
    }
}
