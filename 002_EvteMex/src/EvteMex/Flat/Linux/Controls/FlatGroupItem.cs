/*
 * Builds a tree item as a header row stacked over a child panel: a left click on the header
 * toggles IsExpanded, which rotates the triangle 45 degrees and shows or collapses the child
 * panel.
 */
using System;
using CPF.Data;
using CPF.Drawing;
using CPF.Shapes;
using CPF.Controls;
using CPF.Animation;
using CPF;
using CPF.Styling;
using CPF.Input;
using CPF.Design;

namespace EvteMex.Flat.Linux.Controls
{
    [DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls/Stylesheet1.css")]
    public class FlatGroupItem : TreeViewItem
    {
        protected override void InitializeComponent()
        {
            if (!String.IsNullOrWhiteSpace(this.DisplayMemberPath)) this["Content"] = this.DisplayMemberPath;
            if (!String.IsNullOrWhiteSpace(this.ItemsMemberPath)) this["Items"] = this.ItemsMemberPath;
            this.Width = 999;
            Panel root = this.ItemsPanel.CreateElement();
            root.Name = "ItemsHost";
            root.PresenterFor = this;
            root.MarginLeft = 0f;
            root.MinWidth = 999;
            root["Visibility"] = new ValueTuple<object, string, Func<object, object>>(this, "IsExpanded", p => (bool)p ? Visibility.Visible : Visibility.Collapsed);

            this.Children.Add(new StackPanel()
            {
                MarginLeft = 0f,
                Orientation = Orientation.Vertical,
                Width = 999,
                PresenterFor = this,
                Name = "PART_HeadPanel",
                Children =
                {
                    new StackPanel()
                    {
                        Name = "PART_Head",
                        PresenterFor = this,
                        MarginLeft = 0f,
                        Width = 999,
                        Height = 26,
                        Orientation = Orientation.Horizontal,
                        Children =
                        {
                            new Polygon()
                            {
                                IsAntiAlias = true,
                                MarginLeft = 3,
                                Width = 12,
                                RenderTransformOrigin = new PointField("0.5", "0.5"),
                                Points = { new Point(2, 2), new Point(2, 10), new Point(6, 6) },
                                Bindings = { { "Transform", "IsExpanded", 3, BindingMode.OneWay, p => (bool)p ? new RotateTransform(45) : Transform.Identity } }
                            },
                            new ContentControl()
                            {
                                MarginLeft = 3f,
                                Bindings =
                                {
                                    { "Content", "Content", 3, BindingMode.OneWay },
                                    { "ContentTemplate", "HeadTemplate", 3, BindingMode.OneWay }
                                }
                            }
                        },
                        Commands =
                        {
                            { nameof(MouseDown), (o, e) => this.SingleSelect() },
                            { nameof(MouseDown), (o, e) => { var me = (MouseButtonEventArgs)e; if (me.MouseButton == MouseButton.Left) { me.Handled = true; this.IsExpanded = !this.IsExpanded; } } }
                        }
                    },
                    root
                }
            });
            if (this.IsExpanded && root.Parent == null) this.FindPresenterByName<Panel>("PART_HeadPanel").Children.Add(root);
        }

        [PropertyChanged("IsExpanded")]
        private void OnIsExpandedChanged(object newValue, object oldValue, PropertyMetadataAttribute attribute)
        {
            if ((bool)newValue)
            {

                // When the item expands and the items panel is not in the visual tree, it is
                // re-attached under the header.
                if (this.ItemsHost.Root == null)
                {
                    this.FindPresenterByName<Panel>("PART_HeadPanel").Children.Add(this.ItemsHost);
                }
                
            }
           
        }
    }
}
