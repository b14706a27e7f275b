/*
 * Tab control that moves its header strip and content between grid cells, following its bound
 * TabPage dock value, and reports each tab switch.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;

namespace TabGridSample
{
    internal class DockGridTabControl : CPF.Controls.TabControl
    {
        protected override void InitializeComponent()
        {
            Children.Add(new Grid()
            {
               Width="100%",Height="100%",
               ColumnDefinitions=
               {
                   new ColumnDefinition ()
                   {
                       Width="Auto",
                       Bindings = { { nameof(ColumnDefinition.Width), "TabPage", this, BindingMode.OneWay, a => (Dock)a == Dock.Left ? GridLength.Auto : GridLength.Star } },
                   },
                   new ColumnDefinition ()
                   {
                       Width=(GridLength)0f,
                       Bindings = { { nameof(ColumnDefinition.Width), "TabPage", this, BindingMode.OneWay, a => (Dock)a switch { Dock.Left => GridLength.Star, Dock.Right => GridLength.Auto, _ => (GridLength)0f } } },
                   },
               },
               RowDefinitions=
               {
                   new RowDefinition ()
                   {
                       Height="Auto",
                       Bindings = { { nameof(RowDefinition.Height), "TabPage", this, BindingMode.OneWay, a => (Dock)a == Dock.Top ? GridLength.Auto : GridLength.Star } },
                   },
                   new RowDefinition ()
                   {
                       Bindings = { { nameof(RowDefinition.Height), "TabPage", this, BindingMode.OneWay, a => (Dock)a switch { Dock.Top => GridLength.Star, Dock.Bottom => GridLength.Auto, _ => (GridLength)0f } } },
                   },
               },
               Children=
               {
                   new Border()
                   {
                        Attacheds =
                        {
                            { Grid.ColumnIndex, 0, "TabPage", this, BindingMode.OneWay, a => (Dock)a == Dock.Right ? 1 : 0 },
                            { Grid.RowIndex, 0, "TabPage", this, BindingMode.OneWay, a => (Dock)a == Dock.Bottom ? 1 : 0 },
                        },
                        Name = "HeaderRegion",
                        BorderFill = Color.Transparent,
                        Background = Color.Transparent,
                        BorderThickness = new Thickness(1),
                        BorderType = BorderType.BorderThickness,
                        Width="100%",
                        MarginLeft=0,
                        Padding = new Thickness(0, 0, 0, 0),
                        Bindings =
                        {
                            { nameof(Border.Width), "TabPage", this, BindingMode.OneWay, a => (int)(Dock)a % 2 == 0 ? (FloatField)"Auto" : (FloatField)"100%" },
                            { nameof(Border.Height), "TabPage", this, BindingMode.OneWay, a => (int)(Dock)a % 2 == 0 ? (FloatField)"100%" : (FloatField)"Auto" },
                        },
                        Child=new WrapPanel()
                        {
                            Orientation = Orientation.Horizontal,
                            Name ="Headers",
                            PresenterFor=this,
                            MarginLeft=0,
                            Width="100%",
                            Bindings =
                            {
                                { nameof(WrapPanel.Orientation), "TabPage", this, BindingMode.OneWay, a => (int)(Dock)a % 2 == 0 ? Orientation.Vertical : Orientation.Horizontal },
                                { nameof(WrapPanel.Width), "TabPage", this, BindingMode.OneWay, a => (int)(Dock)a % 2 == 0 ? (FloatField)"Auto" : (FloatField)"100%" },
                                { nameof(WrapPanel.Height), "TabPage", this, BindingMode.OneWay, a => (int)(Dock)a % 2 == 0 ? (FloatField)"100%" : (FloatField)"Auto" },
                            },
                        },
                   },
                   new Border()
                   {
                       Name="Content",
                       Attacheds =
                       {
                           { Grid.ColumnIndex, 0, "TabPage", this, BindingMode.OneWay, a => (Dock)a == Dock.Left ? 1 : 0 },
                           { Grid.RowIndex, 1, "TabPage", this, BindingMode.OneWay, a => (Dock)a == Dock.Top ? 1 : 0 },
                       },
                      Width="100%",
                      Height="100%",
                      BorderFill=null,
                     ClipToBounds=true,
                      Child=new Panel() { Name="Presenter",Width="100%",Height="100%",PresenterFor=this, },
                   }
               }
		});
        }
        internal event Action<TabItem> EnabledSwitchChanged;
        protected override void OnSwitch(TabItem old, TabItem item)
        {
            base.OnSwitch(old, item);
            // Raised after the base switch, passing only the newly selected item.
            EnabledSwitchChanged?.Invoke(item);
        }

    }
}
