/*
 * A ContentItem that wraps a single image, like ImageFrame but with no index.
 */
using CPF;
using CPF.Drawing;
using CPF.Controls;
using CPF.Threading;
using CPF.Styling;
using ChatContent;

namespace App.Imaging.Previews
{
    internal class PreviewFrame : ContentItem
    {
        /// <summary>
        /// Private, so only code inside this class can create an instance.
        /// </summary>
        private PreviewFrame(CPF.Drawing.Image source)
        {
            Source = source;
        }

        internal CPF.Drawing.Image Source
        {
            get => source;
            set => source = value;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CPF.Drawing.Image source;

        /// <summary>
        /// Always returns false, whatever the image.
        /// </summary>
        public bool IsPlaceholder()
        {
            return false;
        }
    }
}
