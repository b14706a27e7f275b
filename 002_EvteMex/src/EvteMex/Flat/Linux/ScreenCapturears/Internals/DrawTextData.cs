/*
 * Holds one piece of text placed on a screen capture: the string, its font and the rectangle it
 * occupies, plus a flag saying whether entry of that text is finished. The parameterless
 * constructor leaves the text and font null and the rectangle at its default.
 */
using CPF.Drawing;

namespace EvteMex.Flat.Linux.ScreenCapturears.Internals
{
    /// <summary>
    /// 文本绘制数据。
    /// </summary>
    public class DrawTextData
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        public DrawTextData()
        {
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        public DrawTextData(string text, CPF.Drawing.Font font, CPF.Drawing.Rect textRect)
        {
            m_Text = text;
            m_Font = font;
            m_TextRect = textRect;
        }

        private string m_Text;
        /// <summary>
        /// 文本。
        /// </summary>
        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        private CPF.Drawing.Font m_Font;
        /// <summary>
        /// 字体。
        /// </summary>
        public CPF.Drawing.Font Font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        private Rect m_TextRect;
        /// <summary>
        /// 文本矩形。
        /// </summary>
        public Rect TextRect
        {
            get { return m_TextRect; }
            set { m_TextRect = value; }
        }

        /// <summary>
        /// False by default, including after either constructor, because neither one sets it.
        /// </summary>
        private bool m_Completed;
        /// <summary>
        /// 已完成。
        /// </summary>
        public bool Completed
        {
            get { return m_Completed; }
            set { m_Completed = value; }
        }
    }
}
