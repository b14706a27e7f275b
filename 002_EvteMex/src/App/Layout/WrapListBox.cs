/*
 * Lays items out in a 300-by-300 wrap panel, and wraps that panel in a virtualization presenter
 * when IsVirtualizing is set.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using System.Runtime.CompilerServices;

namespace App.Layout
{
    class WrapListBox : ListBox
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            WrapPanel content = new WrapPanel();
            content.Name = "content";
            content.PresenterFor = this;
            content.Height = new(300);
            content.Width = new(300);
            if (IsVirtualizing)
            {
                Children.Add(new WrapPanel()
                {
                    Width = new(300),
                    Height = new(300),
                    Children =
                {
                    new VirtualizationPresenter<ListBoxItem>(){Child = content,PresenterFor = this}
                }
                });
            }
            else
            {
                Children.Add(new WrapPanel()
                {
                    Width = new(300),
                    Height = new(300),
                    Children =
                    {
                        content
                    }
                });
            }
        }
    }
}
