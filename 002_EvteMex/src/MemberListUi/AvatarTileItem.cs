using CPF;
using CPF.Controls;

namespace MemberListUi
{
    /// <summary>
    /// One tile of a wrap list of files (file picker, network disk): the file's icon above its
    /// name, bound to a FileBrowser.FileItem.
    /// </summary>
    internal class AvatarTileItem : ListBoxItem
    {
        protected override void InitializeComponent()
        {
            this.Width = 80;
            this.Height = 90;
            this.Bindings.Add("ToolTip", "ToolTip", null, BindingMode.OneWay);
            this.Children.Add(new Picture() { MarginTop = 5, Width = 48, Height = 48, Stretch = Stretch.Uniform,
                Bindings = { { "Source", "FileIco", null, BindingMode.OneWay } } });
            this.Children.Add(new TextBlock() { MarginTop = 58, Width = 76, Height = 30, ClipToBounds = true,
                Bindings = { { "Text", "Name", null, BindingMode.OneWay } } });
        }
    }
}
