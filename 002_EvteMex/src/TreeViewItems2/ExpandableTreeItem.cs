/*
 * Tree item with a fixed 188-pixel layout: a header row with a rotating arrow and bound content,
 * which toggles expansion on left click. The child items panel sits below it and is shown only
 * while expanded.
 */
using System;
using CPF;
using CPF.Animation;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Reactive;
using CPF.Shapes;
using CPF.Styling;

namespace TreeViewItems2   
#pragma warning disable
{
    class ExpandableTreeItem : CPF.Controls.TreeViewItem
    {
        protected override void InitializeComponent()
        {
            if (!string.IsNullOrWhiteSpace(this.DisplayMemberPath))
            {
                this["Text"] = this.DisplayMemberPath;
            }
            if (!string.IsNullOrWhiteSpace(this.ItemsMemberPath))
            {
                this["ItemsSource"] = this.ItemsMemberPath;
            }
            this.Width = 188;
            Panel e = this.ItemsPanel.CreateElement();
            e.Name = "Nqf0afuZAFn0Qgl08YH";
            e.PresenterFor = this;
            e.MarginLeft = 0f;
            e.MinWidth = 188f;
            e["Visibility"] = new ValueTuple<object, string, Func<object, object>>(this, "$IsExpanded", o => (bool)o ? Visibility.Visible : Visibility.Collapsed);
            this.Children.Add(new StackPanel
            {
                MarginLeft = 0f,
                Orientation = Orientation.Vertical,
                Width = 188,
                PresenterFor = this,
                Name = "Hr5m8N62iKDDgycP393",
                Children =
                {
                    new StackPanel
                    {
                        Name = "Yre6Plrk7T9US6sHXvl",
                        PresenterFor = this,
                        MarginLeft = 0f,
                        Width = 188f,
                        Height = 22f,
                        Orientation = Orientation.Horizontal,
                        Children =
                        {
                            new Polygon
                            {
                                IsAntiAlias = true,
                                MarginLeft = 3f,
                                Width = 12f,
                                RenderTransformOrigin = new CPF.PointField(0.5f,0.5f),
                                Points =
                                {
                                    new CPF.Drawing.Point(2f,2f),
                                    new CPF.Drawing.Point(2f,10f),
                                    new CPF.Drawing.Point(6f,6f)
                                },
                                Bindings =
                                {
                                    {"RenderTransform","$IsExpanded",3,BindingMode.OneWay, o => (bool)o ? (Transform)new RotateTransform(45f) : Transform.Identity, null,null,null}
                                },
                                Triggers =
                                {
                                    new Trigger
                                    {
                                        Property="IsPointerOver",
                                        Setters =
                                        {
                                            {"Foreground", "White"}
                                        }
                                    }
                                }
                            },
                            new ContentControl
                            {
                                MarginLeft = 3f,
                                Bindings =
                                {
                                    {"Content","Text",3,BindingMode.OneWay},
                                    {"ContentTemplate","DataTemplate",3,BindingMode.OneWay}
                                }
                            }
                        },
                        Triggers =
                        {
                            new Trigger
                            {
                                Property="IsPointerOver",
                                Setters =
                                {
                                    {"Background", "White"}
                                }
                            }
                        },
                        Commands =
                        {
                            {"PointerPressed", (sender, param)=>{
                                SingleSelect();
                            }},
                            {"PointerPressed", (sender, param)=>{
                                OnPointerPressed((CPF.Input.MouseButtonEventArgs)param);
                            }}
                        }
                    }
                }
            });
            if (this.IsExpanded)
            {
                this.FindPresenterByName<CPF.Controls.Panel>("Hr5m8N62iKDDgycP393").Children.Add(e);
            }
        }

        /// <summary>
        /// The first expansion inserts ItemsHost into the outer panel only when it has no root, so
        /// repeated toggles never add it twice.
        /// </summary>
        [PropertyChanged("IsExpanded")]
        private void ExpandedChanged(object value, object oldvalue, PropertyMetadataAttribute metadata)
        {
            if ((bool)value)
            {
                if(this.ItemsHost.Root == null)
                    this.FindPresenterByName<CPF.Controls.Panel>("Hr5m8N62iKDDgycP393").Children.Add(this.ItemsHost);
            }
        }
        private void OnPointerPressed(CPF.Input.MouseButtonEventArgs e)
        {
            if (e.MouseButton == CPF.Input.MouseButton.Left)
            {
                e.Handled = true;
                this.IsExpanded = !this.IsExpanded;
            }
        }
    }
}
#pragma warning restore
