using CPF.Drawing;
using EvteMex.Flat.Linux.Controls;
using TextUtilities;

namespace ChatTextItems
{
    /// <summary>
    /// One piece of a message's text (a character or a line break), measured and drawn on its own
    /// so that a bubble can wrap between any two pieces.
    /// </summary>
    internal class ChatTextItem : ICydebexChatInputItem
    {
        static Font TextFont = new Font("微软雅黑", 14f, FontStyles.Regular);
        static Font SmallFont = new Font("微软雅黑", 12f, FontStyles.Regular);

        Font font;
        bool isMine;
        bool highlight;
        Size size;

        public ChatTextItem(string content, bool isMine, bool highlight, bool isSmall)
        {
            this.Content = content;
            this.isMine = isMine;
            this.highlight = highlight;
            this.font = isSmall ? SmallFont : TextFont;
            this.size = this.IsEnter ? new Size() : TextMeasurer.MeasureText(content, this.font);
        }

        public string Content { get; private set; }

        public int Width => (int)this.size.Width;

        public int Height => (int)this.size.Height;

        public bool IsEnter => this.Content == "\n" || this.Content == "\r\n";

        public void Draw(DrawingContext g, Point location, bool isWhite = false)
        {
            Color color = this.highlight ? Color.Red : (isWhite ? Color.White : Color.Black);
            g.DrawString(location, new SolidColorBrush(color), this.Content, this.font);
        }
    }
}
