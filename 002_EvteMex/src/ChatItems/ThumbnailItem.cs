using CPF;
using CPF.Controls;

namespace ChatItems
{
    /// <summary>
    /// One thumbnail of a chat history window's picture list, bound to a FileItems.FileItem whose
    /// contentImg holds the picture's path.
    /// </summary>
    internal class ThumbnailItem : ListBoxItem
    {
        protected override void InitializeComponent()
        {
            this.Width = 100;
            this.Height = 100;
            this.Children.Add(new Picture() { Width = 96, Height = 96, Stretch = Stretch.Uniform,
                Bindings = { { "Source", "contentImg", null, BindingMode.OneWay } } });
        }
    }
}
