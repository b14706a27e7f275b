/*
 * Builds a GDI+ outline for a rectangle with some or all corners rounded, picked by RoundStyle.
 * Each rounded corner is a quarter arc, and GraphicsPath joins consecutive segments with straight
 * lines. CloseFigure then joins the last point back to the first.
 */
using CPF.Drawing;
using Rect = System.Drawing.Rectangle;

namespace EvteMex.Flat.Linux.ScreenCapturears.Internals
{
    /// <summary>
    /// 路径辅助类。
    /// </summary>
    public static class GraphicsPathHelper
    {
        /// <summary>
        /// 创建路径。
        /// </summary>
        public static System.Drawing.Drawing2D.GraphicsPath CreatePath(Rect rect, int radius, RoundStyle style, bool correction)
        {
            var path = new System.Drawing.Drawing2D.GraphicsPath();
            // With correction on, the right and bottom edges move in by one pixel so the outline
            // stays inside the rectangle. Example: rect (0,0,100,50), radius 10: the top-right arc
            // box starts at x = 100 - 10 - 1 = 89.
            int correctionValue = correction ? 1 : 0;

            switch (style)
            {
                case RoundStyle.None:
                    path.AddRectangle(rect);
                    break;
                case RoundStyle.All:
                    // radius is used as the width and height of each arc's bounding box, so each
                    // corner curve spans radius pixels, not twice radius. Angles run clockwise
                    // from 180 (top-left) through 270, 0 and 90.
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90);
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90);
                    break;
                case RoundStyle.Left:
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    // The right edge stays square: one straight line from top-right to
                    // bottom-right replaces the right-hand arcs.
                    path.AddLine(rect.Right - correctionValue, rect.Y, rect.Right - correctionValue, rect.Bottom - correctionValue);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90);
                    break;
                case RoundStyle.Right:
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90);
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);
                    // The left edge is drawn upward from the bottom-left to the top-left, and
                    // closing the figure links it back to the first arc.
                    path.AddLine(rect.X, rect.Bottom - correctionValue, rect.X, rect.Y);
                    break;
                case RoundStyle.Top:
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90);
                    // The bottom edge is square, running right to left so the figure closes back
                    // at the top-left arc.
                    path.AddLine(rect.Right - correctionValue, rect.Bottom - correctionValue, rect.X, rect.Bottom - correctionValue);
                    break;
                case RoundStyle.Bottom:
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90);
                    // The top edge is square; it runs from the top-left to the top-right, and
                    // closing the figure joins it to the first arc.
                    path.AddLine(rect.X, rect.Y, rect.Right - correctionValue, rect.Y);
                    break;
            }

            path.CloseFigure();

            return path;
        }
    }
}
