// Stand-in for Android's graphics (Android.Graphics, Android.Graphics.Drawables): colours with real ARGB
// arithmetic; drawables and bitmaps keep the name of the picture they came from; nothing is drawn, and a
// compressed bitmap is a blank PNG of its size.
using System;
using System.IO;
using System.IO.Compression;
using Android.App;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb) { _argb = argb; }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { _argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255); }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Gray => new Color(128, 128, 128);
        public static Color Transparent => new Color(0);

        public override string ToString() => A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{_argb:X8}";
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public class DashPathEffect : Java.Lang.Object
    {
        /// <summary>
        /// The intervals and phase are ignored and nothing is kept, unlike Android, where the
        /// effect holds the dash pattern used when stroking.
        /// </summary>
        public DashPathEffect(float[] intervals, float phase) { }
    }

    public class Rect : Java.Lang.Object
    {
        /// <summary>
        /// The coordinates are dropped, unlike Android's Rect, which keeps them as Left, Top, Right
        /// and Bottom.
        /// </summary>
        public Rect(int left, int top, int right, int bottom) { }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { Bitmap = bitmap; }
        internal Bitmap Bitmap { get; }
        public int Width => Bitmap.Width;
        public int Height => Bitmap.Height;
    }

    public class Bitmap : Java.Lang.Object
    {
        /// <summary>The drawable or file the picture came from, shown on the host's screen.</summary>
        internal string Source { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        internal static Bitmap Of(string source, int width, int height) => new Bitmap { Source = source, Width = width, Height = height };

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("width and height must be > 0");
            return Of(null, width, height);
        }

        /// <summary>
        /// Format and quality are ignored and no pixels are encoded: the stream always gets a white
        /// PNG of this size, whereas Android encodes the bitmap's content.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            Png.WriteBlank(stream, Width, Height);
            if (stream is FileStream file)
                AndroidHost.Opened("file written: " + file.Name);
            return true;
        }

        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Png = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        /// <summary>
        /// Only a PNG header is read, so formats Android decodes, such as JPEG, give null here; on
        /// failure opts stays untouched, while Android sets OutWidth and OutHeight to -1.
        /// </summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!Png.TryReadSize(pathName, out int w, out int h))
                return null;
            if (opts != null)
            {
                opts.OutWidth = w;
                opts.OutHeight = h;
                if (opts.InJustDecodeBounds)
                    return null;
            }
            return Bitmap.Of(Path.GetFileName(pathName), w, h);
        }
    }

    internal static class Png
    {
        public static bool TryReadSize(string path, out int width, out int height)
        {
            width = height = 0;
            if (!File.Exists(path))
                return false;
            var head = new byte[24];
            using (var f = File.OpenRead(path))
                if (f.Read(head, 0, 24) < 24 || head[1] != 'P' || head[2] != 'N' || head[3] != 'G')
                    return false;
            width = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
            height = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
            return true;
        }

        /// <summary>A white RGB picture: signature, IHDR, one zlib IDAT, IEND.</summary>
        public static void WriteBlank(Stream stream, int width, int height)
        {
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            Chunk(stream, "IHDR", header);
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 3];
                Array.Fill(row, (byte)255, 1, width * 3);
                for (int y = 0; y < height; y++)
                    z.Write(row);
            }
            Chunk(stream, "IDAT", pixels.ToArray());
            Chunk(stream, "IEND", Array.Empty<byte>());
        }

        private static void Chunk(Stream stream, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
                body[i] = (byte)type[i];
            data.CopyTo(body, 4);
            var word = new byte[4];
            BigEndian(word, 0, data.Length);
            stream.Write(word);
            stream.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            BigEndian(word, 0, (int)~crc);
            stream.Write(word);
        }

        private static void BigEndian(byte[] buffer, int at, int value)
        {
            for (int i = 0; i < 4; i++)
                buffer[at + i] = (byte)(value >> (24 - 8 * i));
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>The resource name, shown on the host's screen.</summary>
        internal string Name { get; set; }
        internal Color? Tint { get; set; }
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;
        public Rect Bounds { get; set; }

        /// <summary>
        /// Nothing is painted; only Name is copied to the target bitmap's Source, unlike Android,
        /// where a drawable renders itself into the canvas.
        /// </summary>
        public virtual void Draw(Canvas canvas) => canvas.Bitmap.Source = Name;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
            Name = bitmap?.Source;
        }

        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }

    public class GradientDrawable : Drawable
    {
        internal Color Color { get; private set; }

        public void SetColor(Color argb) => Color = argb;
    }
}
