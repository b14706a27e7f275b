/*
 * Paints a stretchable nine-slice border image, loaded by name, into a bitmap the size of the
 * target rectangle and wraps it as a tiled texture brush. The constructor starts the image load.
 * CreateBrush rebuilds the bitmap from the current Image and Thickness each time it is called.
 * Corners keep their source size, the four edges stretch along one axis, and the centre stretches
 * along both.
 */
using CPF;
using CPF.Drawing;
using CPF.Input;
using CPF.Styling;
using CPF.Shapes;
using CPF.Controls;
using CPF.Animation;

namespace BorderImages
{
    class NineSliceFill : ViewFill
    {
        /// <summary>
        /// Pixel widths of the slice borders, measured in the source image and reused unchanged in
        /// the output; defaults to 19 on every side.
        /// </summary>
        [PropertyMetadata(typeof(CPF.Thickness), "19")]
        public CPF.Thickness Thickness
        {
            get => GetValue<CPF.Thickness>();
            set => SetValue(value);
        }

        public CPF.Drawing.Image Image
        {
            get => GetValue<CPF.Drawing.Image>();
            set => SetValue(value);
        }

        public NineSliceFill(string img)
        {
            // The loader's callback is marshalled onto the main thread before Image is set, and a
            // null result is replaced by ResourceManager.ErrorImage. Until the callback runs,
            // Image stays null.
            ResourceManager.GetImage(img, a =>
            {
                CPF.Threading.Dispatcher.MainThread.Invoke(() =>
                {
                    if (a == null)
                    {
                        this.Image = ResourceManager.ErrorImage;
                    }
                    else
                    {
                        this.Image = a;
                    }
                });
            });
        }

        public override CPF.Drawing.Brush CreateBrush(in CPF.Drawing.Rect rect, in float renderScaling)
        {
            var img = this.Image;
            // Below one pixel in either dimension, no bitmap can be built, so a transparent brush
            // stands in.
            if (img == null || rect.Width < 1 || rect.Height < 1)
            {
                return new CPF.Drawing.SolidColorBrush(Color.Transparent);
            }
            var t = this.Thickness;
            // The bitmap size truncates fractional widths and heights, so 100.7 becomes 100.
            Bitmap bitmap = new Bitmap((int)rect.Width, (int)rect.Height);
            using (DrawingContext dc = DrawingContext.FromBitmap(bitmap))
            {
                dc.Clear(Color.Transparent);
                // Corners are copied 1:1 from the same-named source corners and drawn whether or
                // not they fit, so with Thickness 19 and a 30-pixel-high rect the top and bottom
                // corners overlap.
                dc.DrawImage(img, new Rect(0, 0, t.Left, t.Top), new Rect(0, 0, t.Left, t.Top));
                dc.DrawImage(img, new Rect(rect.Width - t.Right, 0, t.Right, t.Top), new Rect(img.Width - t.Right, 0, t.Right, t.Top));
                dc.DrawImage(img, new Rect(0, rect.Height - t.Bottom, t.Left, t.Bottom), new Rect(0, img.Height - t.Bottom, t.Left, t.Bottom));
                dc.DrawImage(img, new Rect(rect.Width - t.Right, rect.Height - t.Bottom, t.Right, t.Bottom), new Rect(img.Width - t.Right, img.Height - t.Bottom, t.Right, t.Bottom));

                // Edge strips draw only when the destination and the source both have middle
                // space. For rect height 40, image height 64 and Thickness 19, a 26-pixel source
                // band squeezes into 2 pixels.
                if (rect.Height - t.Vertical > 0 && img.Height - t.Vertical > 0)
                {
                    // The left and right strips sample from t.Top.
                    dc.DrawImage(img, new Rect(0, 0 + t.Top, t.Left, rect.Height - t.Vertical), new Rect(0, t.Top, t.Left, img.Height - t.Vertical));
                }

                if (rect.Width - t.Horizontal > 0 && img.Width - t.Horizontal > 0)
                {
                    dc.DrawImage(img, new Rect(0 + t.Left, 0, rect.Width - t.Horizontal, t.Top), new Rect(t.Left, 0, img.Width - t.Horizontal, t.Top));
                }

                if (rect.Height - t.Vertical > 0 && img.Height - t.Vertical > 0)
                {
                    dc.DrawImage(img, new Rect(rect.Width - t.Right, t.Top, t.Right, rect.Height - t.Vertical), new Rect(img.Width - t.Right, t.Top, t.Right, img.Height - t.Vertical));
                }

                if (rect.Width - t.Horizontal > 0 && img.Width - t.Horizontal > 0)
                {
                    dc.DrawImage(img, new Rect(t.Left, rect.Height - t.Bottom, rect.Width - t.Horizontal, t.Bottom), new Rect(t.Left, img.Height - t.Bottom, img.Width - t.Horizontal, t.Bottom));
                }

                // The centre needs middle space on both axes in both the source and the
                // destination.
                if (rect.Width - t.Horizontal > 0 && rect.Height - t.Vertical > 0 && img.Width - t.Horizontal > 0 && img.Height - t.Vertical > 0)
                {
                    dc.DrawImage(img, new Rect(t.Left, t.Top, rect.Width - t.Horizontal, rect.Height - t.Vertical), new Rect(t.Left, t.Top, img.Width - t.Horizontal, img.Height - t.Vertical));
                }
            }
            // Translating by the rect origin aligns the bitmap's (0,0) with the rect's top-left
            // when the brush is tiled.
            var m = Matrix.Identity;
            m.Translate(rect.X, rect.Y);

            return new TextureBrush(bitmap, WrapMode.Tile, m);
        }
    }
}
