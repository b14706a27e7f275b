/*
 * Converts between byte arrays and CPF images, and computes a size that fits an image inside a
 * square bound while keeping its aspect ratio.
 */
using CPF.Drawing;
using System.IO;

namespace e2KfFTeZx89GM2qPQ4b
{
    internal class ImageHelper
    {
        /// <summary>
        /// 图片转换成CPF.Drawing.Image
        /// </summary>
        /// <param name="byteImg"></param>
        /// <returns></returns>
        public static CPF.Drawing.Image BytesToImage(byte[] byteImg)
        {
            // Stays null for a null or empty array, so such input returns null instead of an
            // image.
            Bitmap bitImg = null;
            if (byteImg != null && byteImg.Length != 0)
            {
                MemoryStream stream = new MemoryStream(byteImg);
                bitImg = new Bitmap(stream);

            }
            return bitImg;

        }


        /// <summary>
        /// 将图片转化成byte[]数组
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public static byte[] ImageToBytes(CPF.Drawing.Image img)
        {
            using (Stream s = img.SaveToStream(ImageFormat.Jpeg))
            {
                byte[] buffer = new byte[s.Length];
                // Rewinds so the read covers the whole encoded JPEG, whatever position saving
                // left.
                s.Seek(0, SeekOrigin.Begin);
                s.Read(buffer, 0, (int)s.Length);
                return buffer;
            }
        }

        /// <summary>
        /// 传入一个图片的最大边，传出一个按照比例转换后的长宽
        /// </summary>
        /// <param name="img"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Size GetFitSize(CPF.Drawing.Image img, int length)
        {
            if (img == null) return new Size(0, 0);
            // Images already within the bound keep their size; they are never enlarged.
            if (img.Width <= length && img.Height <= length) return new Size(img.Width, img.Height);
            float w = 0, h = 0;
            // The longer side becomes length and the other side is scaled by the same ratio, so
            // 800x600 with length 400 gives 400x300. A square image takes the else branch and
            // gives length by length.
            if (img.Width > img.Height)
            {
                w = length;
                h = length * img.Height / img.Width;
            }
            else
            {
                h = length;
                w = length * img.Width / img.Height;
            }
            return new Size(w, h);
        }
    }
}
