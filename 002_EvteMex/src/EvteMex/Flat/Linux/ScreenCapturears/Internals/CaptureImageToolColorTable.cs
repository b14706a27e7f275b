/*
 * Supplies two fixed colours for drawing the capture selection.
 */
using System.Drawing;

namespace EvteMex.Flat.Linux.ScreenCapturears.Internals
{
    /// <summary>
    /// 截图工具的颜色表：选区边框与控制点的颜色，拖动选区时的底色。
    /// </summary>
    public class CaptureImageToolColorTable
    {
        /// <summary>
        /// FromArgb with three arguments gives a fully opaque colour (alpha 255). The field is
        /// readonly, so the value is fixed once the table is constructed.
        /// </summary>
        private readonly Color m_BorderColor = Color.FromArgb(0, 174, 255);
        /// <summary>
        /// 选区边框颜色。
        /// </summary>
        public Color BorderColor
        {
            get { return m_BorderColor; }
        }

        private readonly Color m_BackColorNormal = Color.FromArgb(229, 243, 255);
        /// <summary>
        /// 拖动选区时的底色。
        /// </summary>
        public Color BackColorNormal
        {
            get { return m_BackColorNormal; }
        }
    }
}
