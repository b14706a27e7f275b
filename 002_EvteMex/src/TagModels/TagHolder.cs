/*
 * Exposes a collection of FileBrowser.FileItem objects as one property kept in CpfObject's value
 * store under a looked-up string name.
 */
using Resources;

namespace TagModels
{
    class TagHolder : CPF.CpfObject
    {
        public CPF.Collection<FileBrowser.FileItem> TagList
        {
            get
            {
                return (CPF.Collection<FileBrowser.FileItem>)GetValue(StringDecryptor.GetStringAt(10196));
            }
            set
            {
                SetValue<CPF.Collection<FileBrowser.FileItem>>(value, StringDecryptor.GetStringAt(10196));
            }
        }
    }
}
