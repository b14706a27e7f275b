/*
 * A ContentItem that wraps one image with an integer position. The constructor stores the index
 * through SetIndex, then the image through Source. Both accessors are plain field reads and writes
 * with no checks, so null images and negative indexes are kept as given.
 */
using CPF;
using CPF.Drawing;
using CPF.Controls;
using CPF.Threading;
using CPF.Styling;
using ChatContent;

namespace App.Imaging
{
    internal class ImageFrame : ContentItem
    {
        internal ImageFrame(int index, CPF.Drawing.Image source)
        {
            SetIndex(index);
            Source = source;
        }

        internal CPF.Drawing.Image Source
        {
            get => source;
            set => source = value;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CPF.Drawing.Image source;

        internal int GetIndex() => index;

        internal void SetIndex(int value) => index = value;

        /// <summary>
        /// Always returns false, whatever the image or index.
        /// </summary>
        public bool IsPlaceholder()
        {
            return false;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int index;
    }
}
