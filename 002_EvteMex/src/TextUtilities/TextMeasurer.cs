/*
 * Measures strings with the default CPF drawing factory and shortens a string to fit a width by
 * measuring ever longer prefixes until one reaches it.
 */
using System;
using System.Runtime.CompilerServices;

namespace TextUtilities
{
    internal class TextMeasurer
    {
        #region 私有方法

        //超出宽度截断长字符串
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string CutForWidth(string str, CPF.Drawing.Font font, int width)
        {
            CPF.Drawing.Size strActSize = MeasureText(str, font);
            string tempStr = String.Empty;
            // Strings narrower than the width return unchanged; the comparison is >=, so text
            // exactly as wide as the limit is still cut.
            if (strActSize.Width >= width)
            {
                char[] chars = str.ToCharArray();
                for (int i = 0; i < chars.Length - 1; i++)
                {
                    tempStr += chars[i].ToString();
                    // Each step remeasures the whole prefix, so a string of n characters can cost
                    // up to n measurements.
                    strActSize = MeasureText(tempStr, font);
                    if (strActSize.Width >= width)
                    {
                        // Drops up to two characters to make room for the ellipsis; a first
                        // character already at or past the width leaves only the ellipsis.
                        tempStr = tempStr.Substring(0, Math.Max(0, tempStr.Length - 2));
                        // Example: width 50 and prefix "abcde" being the first to reach 50 yields
                        // "abc...".
                        tempStr += "...";
                        return tempStr;
                    }
                }
                return tempStr;
            }
            return str;

        }

        //计算字符串宽度
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static CPF.Drawing.Size MeasureText(string str, CPF.Drawing.Font font, int width = 0)
        {
            // Null or empty input returns a zero Size without calling the factory.
            if (String.IsNullOrEmpty(str))
            {
                return new CPF.Drawing.Size();
            }

            // Zero means no width is passed to MeasureString; any other value is forwarded as its
            // width argument.
            if (width == 0)
            {
                return CPF.Drawing.DrawingFactory.Default.MeasureString(str, font);
            }
            return CPF.Drawing.DrawingFactory.Default.MeasureString(str, font, width);
        }
        #endregion
    }
}
