/*
 * Holds a collection of file items as a CpfObject property, keyed by a string looked up by index.
 */
using CPF;

namespace Tagging
{
    class TagHolder : CpfObject
    {
        public Collection<FileBrowser.FileItem> TagList
        {
            // The getter and setter must use the same index, or the stored value would not be
            // found again.
            get { return (Collection<FileBrowser.FileItem>)GetValue(Resources.StringDecryptor.GetStringAt(10196)); }
            set { SetValue(value, Resources.StringDecryptor.GetStringAt(10196)); }
        }
    }
}
