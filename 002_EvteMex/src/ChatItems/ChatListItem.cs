/*
 * Renders one FileItem as a chat list entry. InitializeComponent in the designer part stores
 * SortOrder and builds the layout. OnInitialized then fills the "content" text box with the item's
 * blocks, but only when SortOrder is 0. Clicking the picture opens its image in a modal preview
 * window over the root window.
 */
using FileItems;

namespace ChatItems
{
	[CPF.Design.DesignerLoadStyleAttribute("res://EvteMexFlat/Stylesheet1.css")]
	internal partial class ChatListItem : CPF.Controls.ListBoxItem
	{
		/// <summary>
		/// Copied from the DataContext's SortOrder during InitializeComponent. A value of 0 is the
		/// only case in which the text box is made visible.
		/// </summary>
		private long sortOrder;

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Other SortOrder values leave the text box collapsed, so it is not filled.
            if (sortOrder == 0)
            {
                CPF.Controls.TextBox content = FindPresenterByName<CPF.Controls.TextBox>("content");
                FileItem dataContext = ((FileItem)(this.DataContext));
                foreach (var one in dataContext.GetBlocks())
                {
                    content.Document.Add(one);

                }

            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ItemMouseDown( object sender, CPF.Input.MouseButtonEventArgs  e)
        {
            var content = FindPresenterByName<CPF.Controls.TextBox>("content");

        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetImageHeight(string fileUrl)
        {
            // The bitmap is disposed once its height is read. The designer caps the result at 100,
            // so 250 becomes 100.
            using (var picture = new  CPF.Drawing.Bitmap((CPF.Drawing.Image)fileUrl))
            {
                int pictureheight =  picture.Height;
                return pictureheight;
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OpenImagePreview(CPF.CpfObject sender, object args)
        {
            var picture = FindPresenterByName<CPF.Controls.Picture>("LzVpIRVXxI");
            // Reloads the image from the string form of the picture's Source, because the preview
            // window takes an Image.
            var img = CPF.Drawing.Image.FromFile(picture.Source.ToString());
            var previewWindow = new global::ImagePreview.ImagePreviewWindow(img);
            previewWindow.ShowDialog((CPF.Controls.Window)Root);
        }
    }
        
}
