/*
 * Wraps one picture for the message layout: it reports the picture's size, never counts as a line
 * break, has empty content, and draws the picture unscaled at the given point.
 */
using CPF.Drawing;
using EvteMex.Flat.Linux.Controls;

namespace Emotions
{
    /// <summary>
    /// An emotion picture placed among the text pieces of a message, drawn at its own size.
    /// </summary>
    internal class EmotionItem : ICydebexChatInputItem
    {
        Image image;

        public EmotionItem(int index, Image image)
        {
            this.Index = index;
            this.image = image;
        }

        public int Index { get; private set; }

        public string Content => string.Empty;

        /// <summary>
        /// A null image gives a 0 by 0 item, so the layout leaves it no room.
        /// </summary>
        public int Width => this.image == null ? 0 : this.image.Width;

        public int Height => this.image == null ? 0 : this.image.Height;

        public bool IsEnter => false;

        public void Draw(DrawingContext g, Point location, bool isWhite = false)
        {
            if (this.image != null)
            {
                // The whole source picture goes into a rectangle of the same size, so it is drawn
                // at its own size; isWhite is not used.
                g.DrawImage(this.image, new Rect(location, new Size(this.Width, this.Height)), new Rect(0, 0, this.Width, this.Height));
            }
        }
    }
}
