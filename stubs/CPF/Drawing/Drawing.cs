// Stand-in for CPF's drawing types (CPF is a renderer served by no registry): colours parsed from
// the strings the code writes, fills, sizes and images that keep their size. Nothing is drawn.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace CPF.Drawing
{
    public struct Color
    {
        public Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromRgb(byte r, byte g, byte b) { return new Color(255, r, g, b); }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color(a, r, g, b); }
        public static Color FromArgb(uint argb) { return new Color((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb); }

        public static Color Transparent { get { return new Color(0, 255, 255, 255); } }
        public static Color White { get { return FromRgb(255, 255, 255); } }
        public static Color Black { get { return FromRgb(0, 0, 0); } }
        public static Color Gray { get { return FromRgb(128, 128, 128); } }
        public static Color LightGray { get { return FromRgb(211, 211, 211); } }
        public static Color Red { get { return FromRgb(255, 0, 0); } }
        public static Color Blue { get { return FromRgb(0, 0, 255); } }
        public static Color SkyBlue { get { return FromRgb(135, 206, 235); } }
        public static Color LightSkyBlue { get { return FromRgb(135, 206, 250); } }
        public static Color FloralWhite { get { return FromRgb(255, 250, 240); } }

        /// <summary>"#rgb", "#rrggbb", "#aarrggbb" (or "0x" in place of "#") or one of the colour names above.</summary>
        public static bool TryParse(string s, out Color color)
        {
            color = default(Color);
            if (string.IsNullOrWhiteSpace(s)) return false;
            s = s.Trim();
            if (s.StartsWith("#") || s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                string h = s.Substring(s[0] == '#' ? 1 : 2);
                if (h.Length == 3) h = "" + h[0] + h[0] + h[1] + h[1] + h[2] + h[2];
                if (h.Length == 6) h = "ff" + h;
                uint v;
                if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return false;
                color = FromArgb(v);
                return true;
            }
            PropertyInfo p = typeof(Color).GetProperty(s, BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (p == null || p.PropertyType != typeof(Color)) return false;
            color = (Color)p.GetValue(null);
            return true;
        }

        public static Color Parse(string s)
        {
            Color c;
            if (!TryParse(s, out c)) throw new FormatException("Not a colour: " + s);
            return c;
        }

        public static implicit operator Color(string s) { return Parse(s); }

        public override string ToString()
        {
            return string.Format("#{0:x2}{1:x2}{2:x2}{3:x2}", A, R, G, B);
        }
    }

    public static class ColorExtensions
    {
        /// <summary>The colour a string such as "#ffffff" names.</summary>
        public static Color ToColor(this string s)
        {
            return Color.Parse(s);
        }
    }

    public struct Size
    {
        public Size(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }
        public float Height { get; set; }
    }

    public struct Point
    {
        public static readonly Point Empty = new Point();

        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }

    public struct Vector
    {
        public Vector(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Right { get { return X + Width; } }
        public float Bottom { get { return Y + Height; } }
        public bool IsEmpty { get { return Width <= 0 || Height <= 0; } }
        public Point Center { get { return new Point(X + Width / 2, Y + Height / 2); } }
        public Size Size { get { return new Size(Width, Height); } set { Width = value.Width; Height = value.Height; } }
        public static Rect Empty { get { return new Rect(); } }

        public bool Contains(in Point point)
        {
            return point.X >= X && point.X <= Right && point.Y >= Y && point.Y <= Bottom;
        }
    }

    public abstract class Brush : IDisposable
    {
        public static implicit operator Brush(Color color) { return new SolidColorBrush(color); }

        public virtual void Dispose() { }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        /// <summary>A colour as 0xRRGGBB (opaque) or 0xAARRGGBB.</summary>
        public SolidColorBrush(uint argb) : this(Color.FromArgb(argb > 0xffffff ? argb : 0xff000000 | argb)) { }

        public Color Color { get; set; }
    }

    public enum ImageFormat
    {
        Png,
        Jpeg,
        Bmp,
        Gif,
    }

    /// <summary>An image: its bytes and its size, read from the file's header (PNG, JPEG, GIF, BMP). Nothing decodes pixels.</summary>
    public class Image : IDisposable
    {
        internal byte[] data;

        protected Image() { }

        protected Image(byte[] data)
        {
            this.data = data;
            int w, h;
            ImageHeader.Read(data, out w, out h);
            Width = w;
            Height = h;
        }

        public int Width { get; protected set; }
        public int Height { get; protected set; }

        public static Image FromFile(string path)
        {
            return new Bitmap(File.ReadAllBytes(path));
        }

        /// <summary>The image read from the file at the path.</summary>
        public static explicit operator Image(string path) { return FromFile(path); }

        public static Image FromStream(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            return new Bitmap(ms.ToArray());
        }

        /// <summary>The image's own bytes (no format is converted); a bitmap made in memory is saved as a blank PNG of its size.</summary>
        public Stream SaveToStream(ImageFormat format)
        {
            return new MemoryStream(data ?? ImageHeader.BlankPng(Width, Height));
        }

        public void SaveToFile(string path)
        {
            File.WriteAllBytes(path, data ?? ImageHeader.BlankPng(Width, Height));
        }

        public virtual void Dispose() { }
    }

    public class Bitmap : Image
    {
        public Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public Bitmap(Image image) : base(image.data)
        {
            Width = image.Width;
            Height = image.Height;
        }

        public Bitmap(Stream stream) : this(ReadAll(stream)) { }

        internal Bitmap(byte[] bytes) : base(bytes) { }

        private static byte[] ReadAll(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }

    internal static class ImageHeader
    {
        /// <summary>A transparent PNG of the size: header, zlib-packed rows of zeros, end.</summary>
        public static byte[] BlankPng(int w, int h)
        {
            if (w <= 0 || h <= 0) return new byte[0];
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            ihdr[0] = (byte)(w >> 24); ihdr[1] = (byte)(w >> 16); ihdr[2] = (byte)(w >> 8); ihdr[3] = (byte)w;
            ihdr[4] = (byte)(h >> 24); ihdr[5] = (byte)(h >> 16); ihdr[6] = (byte)(h >> 8); ihdr[7] = (byte)h;
            ihdr[8] = 8;
            ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            MemoryStream rows = new MemoryStream();
            using (System.IO.Compression.ZLibStream z = new System.IO.Compression.ZLibStream(rows, System.IO.Compression.CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + 4 * w];
                for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
            }
            WriteChunk(png, "IDAT", rows.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] chunk = new byte[8 + body.Length];
            chunk[0] = (byte)(body.Length >> 24); chunk[1] = (byte)(body.Length >> 16); chunk[2] = (byte)(body.Length >> 8); chunk[3] = (byte)body.Length;
            for (int i = 0; i < 4; i++) chunk[4 + i] = (byte)type[i];
            Array.Copy(body, 0, chunk, 8, body.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < chunk.Length; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            crc = ~crc;
            s.Write(chunk, 0, chunk.Length);
            s.Write(new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
        }

        public static void Read(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
            }
            else if (d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
            {
                w = d[6] | (d[7] << 8);
                h = d[8] | (d[9] << 8);
            }
            else if (d[0] == 'B' && d[1] == 'M' && d.Length >= 26)
            {
                w = BitConverter.ToInt32(d, 18);
                h = Math.Abs(BitConverter.ToInt32(d, 22));
            }
            else if (d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte m = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return;
                    }
                    i += 2 + len;
                }
            }
        }
    }
}
