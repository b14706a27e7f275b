/*
 * Builds a fixed-width tree item with a header row above a child-items host. The host's visibility
 * follows IsExpanded, and the host is added to the "presenter" panel when the item expands.
 */
using CPF;
using CPF.Controls;
using System;
namespace EvteMex.Flat.Linux.Controls
{
    [CPF.Design.DesignerLoadStyle("res://EvteMexFlat.Controls/Stylesheet1.css")]
    public class EditGroupItem : TreeViewItem
    {
        protected override void InitializeComponent()
        {
            if (!string.IsNullOrWhiteSpace(this.DisplayMemberPath)) { this["Header"] = this.DisplayMemberPath; }
            if (!string.IsNullOrWhiteSpace(this.ItemsMemberPath)) { this["Items"] = this.ItemsMemberPath; }

            this.Width = 186f;
            var itemsHost = this.ItemsPanel.CreateElement();
            itemsHost.Name = "itemsHost";
            itemsHost.PresenterFor = this;
            itemsHost.MarginLeft = 0;
            itemsHost.MinWidth = 186f;
            itemsHost["Visibility"] = new ValueTuple<object, string, Func<object, object>>(this, "IsExpanded", (p) => { return (bool)p ? Visibility.Visible : Visibility.Collapsed; });
            this.Children.Add(new StackPanel { MarginLeft = 0, Orientation = CPF.Controls.Orientation.Vertical, Width = 186f, PresenterFor = this, Name = "presenter", Children = { new StackPanel { Name = "headerPresenter",PresenterFor=this,MarginLeft=0,Width= 186f,Height= 26f,Orientation= Orientation.Horizontal,Children= {

             new ContentControl {MarginLeft = 26, Bindings = { { nameof(ContentControl.Content), "Header", (byte)3, BindingMode.OneWay }, { "Visibility", "Visibility", (byte)3, BindingMode.OneWay } } } ,
            

            } }, itemsHost } });
            if (this.IsExpanded && itemsHost.Parent == null)
            {
                this.FindPresenterByName<Panel>("presenter").Children.Add(itemsHost);
            }
        }
        [PropertyChanged("IsExpanded")]
        void IsExpandedChanged(object newValue, object oldValue, PropertyMetadataAttribute propertyMetadata)
        {
            if ((bool)newValue == true)
            {
                // A null Root is taken to mean that the host is not yet attached, so it is added
                // at most once.
                if (this.ItemsHost.Root == null)
                {
                    this.FindPresenterByName<Panel>("presenter").Children.Add(this.ItemsHost);
                }
            }

        }
    }
}
