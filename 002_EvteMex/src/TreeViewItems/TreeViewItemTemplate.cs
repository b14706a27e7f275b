/*
 * Tree row 32 high with a bound image, label and orange footer, shaded gray on hover or selection,
 * and 300 wide in the designer.
 */
namespace TreeViewItems
{
    using CPF;
    using CPF.Controls;
    using System;
    using System.Runtime.CompilerServices;
    internal class TreeViewItemTemplate : TreeViewItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            if (base.DesignMode)
            {
                this.Width = 300;
                base.Background = "#eeeeee";
            }
            else
            {
                this.Width = "100%";
            }
            this.Height = 32;
            base.Children.Add(new WrapPanel
            {
                Size = SizeField.Fill,
                Children =
                {
                    new Picture
                    {
                        MarginLeft = 3,
                        Height = 28,
                        Width = 28,
                        Stretch = Stretch.Fill,
                        Bindings = { { "Tag", "Image" } }
                    },
                    new TextBlock
                    {
                        FontSize = 14f,
                        MarginLeft = 4,
                        MarginTop = 7,
                        Text = "Img",
                        Bindings = { { "Text", "LabelText" } }
                    },
                    new TextBlock
                    {
                        FontSize = 14f,
                        Foreground = "#ff7417",
                        MarginLeft = 10,
                        MarginTop = 7,
                        Text = "",
                        Bindings = { { "Text", "Footer" } }
                    }
                }
            });
            base.Triggers.Add("IsOver", Relation.Me, null, new ValueTuple<string, object>("Background", "#cccccc"));
            base.Triggers.Add("IsSelected", Relation.Me, null, new ValueTuple<string, object>("Background", "#cccccc"));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TreeViewItemTemplate()
        {
        }
    }
}
