// Stand-in for the Android host: Android.Graphics, drawing through SkiaSharp.
using System;
using System.Globalization;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b, int a)
        {
            argb = (a << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);
        }

        public static Color Black
        {
            get { return new Color(unchecked((int)0xff000000)); }
        }

        public static Color White
        {
            get { return new Color(unchecked((int)0xffffffff)); }
        }

        public static Color Red
        {
            get { return new Color(unchecked((int)0xffff0000)); }
        }

        public static Color Chartreuse
        {
            get { return new Color(unchecked((int)0xff7fff00)); }
        }

        public static Color Transparent
        {
            get { return new Color(0); }
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(red, green, blue, 255);
        }

        public static Color ParseColor(string colorString)
        {
            // Unlike Android, which needs a leading '#' or a colour name such as "red", this takes
            // hex with or without '#', including three digits such as "f80" (read as "ff8800");
            // names and other lengths throw ArgumentException, and non-hex digits fail in
            // uint.Parse.
            string hex = colorString.Trim().TrimStart('#');
            if (hex.Length == 3)
            {
                hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
            }
            if (hex.Length == 6)
            {
                hex = "ff" + hex;
            }
            if (hex.Length != 8)
            {
                throw new ArgumentException("Unknown color: " + colorString);
            }
            return new Color(unchecked((int)uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture)));
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        internal SKColor ToSk()
        {
            return new SKColor(unchecked((uint)argb));
        }
    }

    public class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Point(Point src)
        {
            X = src.X;
            Y = src.Y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public void Set(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public bool IsEmpty
        {
            get { return Left >= Right || Top >= Bottom; }
        }

        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public void Set(Rect src)
        {
            Set(src.Left, src.Top, src.Right, src.Bottom);
        }

        public void Offset(int dx, int dy)
        {
            Left += dx;
            Right += dx;
            Top += dy;
            Bottom += dy;
        }

        public void Inset(int dx, int dy)
        {
            Left += dx;
            Right -= dx;
            Top += dy;
            Bottom -= dy;
        }

        internal SKRect ToSk()
        {
            return new SKRect(Left, Top, Right, Bottom);
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float Width()
        {
            return Right - Left;
        }

        public void Inset(float dx, float dy)
        {
            Left += dx;
            Right -= dx;
            Top += dy;
            Bottom -= dy;
        }

        internal SKRect ToSk()
        {
            return new SKRect(Left, Top, Right, Bottom);
        }
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(SKTypeface sk)
        {
            Sk = sk;
        }

        internal SKTypeface Sk { get; }

        public static Typeface SansSerif { get; } = new Typeface(SKTypeface.FromFamilyName("sans-serif"));

        public static Typeface Serif { get; } = new Typeface(SKTypeface.FromFamilyName("serif"));
    }

    public class PathEffect : Java.Lang.Object
    {
        internal SKPathEffect Sk { get; set; }
    }

    public class DashPathEffect : PathEffect
    {
        public DashPathEffect(float[] intervals, float phase)
        {
            Sk = SKPathEffect.CreateDash(intervals, phase);
        }
    }

    public class Paint : Java.Lang.Object
    {
        internal readonly SKPaint Sk = new SKPaint { IsAntialias = false, Color = SKColors.Black };
        internal readonly SKFont Font = new SKFont { Size = 12 };

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style(SKPaintStyle.Fill);
            public static readonly Style Stroke = new Style(SKPaintStyle.Stroke);
            public static readonly Style FillAndStroke = new Style(SKPaintStyle.StrokeAndFill);

            private Style(SKPaintStyle sk)
            {
                Sk = sk;
            }

            internal SKPaintStyle Sk { get; }
        }

        public sealed class Align : Java.Lang.Object
        {
            public static readonly Align Left = new Align(SKTextAlign.Left);
            public static readonly Align Center = new Align(SKTextAlign.Center);
            public static readonly Align Right = new Align(SKTextAlign.Right);

            private Align(SKTextAlign sk)
            {
                Sk = sk;
            }

            internal SKTextAlign Sk { get; }
        }

        public Color Color
        {
            get { return new Color(unchecked((int)(uint)Sk.Color)); }
            set { Sk.Color = value.ToSk(); }
        }

        public float StrokeWidth
        {
            get { return Sk.StrokeWidth; }
            set { Sk.StrokeWidth = value; }
        }

        public float TextSize
        {
            get { return Font.Size; }
            set { Font.Size = value; }
        }

        public bool AntiAlias
        {
            get { return Sk.IsAntialias; }
            set { Sk.IsAntialias = value; }
        }

        public Align TextAlign { get; set; } = Align.Left;

        public void SetStyle(Style style)
        {
            Sk.Style = style.Sk;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            Font.Typeface = typeface?.Sk;
            return typeface;
        }

        public PathEffect SetPathEffect(PathEffect effect)
        {
            Sk.PathEffect = effect?.Sk;
            return effect;
        }

        public float MeasureText(string text)
        {
            return Font.MeasureText(text);
        }

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            Font.MeasureText(text.Substring(start, end - start), out SKRect r);
            bounds.Set((int)Math.Floor(r.Left), (int)Math.Floor(r.Top), (int)Math.Ceiling(r.Right), (int)Math.Ceiling(r.Bottom));
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        private Bitmap(SKBitmap sk)
        {
            Sk = sk;
        }

        internal SKBitmap Sk { get; }

        public int Width
        {
            get { return Sk.Width; }
        }

        public int Height
        {
            get { return Sk.Height; }
        }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();

            private Config()
            {
            }
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            // The config argument is ignored: every bitmap is RGBA 8888 with premultiplied alpha.
            if (width <= 0 || height <= 0)
            {
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            }
            return new Bitmap(new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
        }

        internal static Bitmap FromSk(SKBitmap sk)
        {
            return new Bitmap(sk);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private SKCanvas sk;

        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
            SetBitmap(bitmap);
        }

        internal Canvas(SKCanvas canvas)
        {
            sk = canvas;
        }

        internal SKCanvas Sk
        {
            get { return sk; }
        }

        public void SetBitmap(Bitmap bitmap)
        {
            sk = new SKCanvas(bitmap.Sk);
        }

        public int Save()
        {
            return sk.Save();
        }

        public void Restore()
        {
            sk.Restore();
        }

        public void Scale(float sx, float sy)
        {
            sk.Scale(sx, sy);
        }

        public void Translate(float dx, float dy)
        {
            sk.Translate(dx, dy);
        }

        public void DrawRect(Rect r, Paint paint)
        {
            sk.DrawRect(r.ToSk(), paint.Sk);
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
            sk.DrawRoundRect(rect.ToSk(), rx, ry, paint.Sk);
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
            sk.DrawCircle(cx, cy, radius, paint.Sk);
        }

        public void DrawLines(float[] pts, Paint paint)
        {
            DrawLines(pts, 0, pts.Length, paint);
        }

        public void DrawLines(float[] pts, int offset, int count, Paint paint)
        {
            SKPaintStyle style = paint.Sk.Style;
            paint.Sk.Style = SKPaintStyle.Stroke;
            for (int i = offset; i + 3 < offset + count && i + 3 < pts.Length; i += 4)
            {
                sk.DrawLine(pts[i], pts[i + 1], pts[i + 2], pts[i + 3], paint.Sk);
            }
            paint.Sk.Style = style;
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            sk.DrawText(text, x, y, paint.TextAlign.Sk, paint.Font, paint.Sk);
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            sk.DrawBitmap(bitmap.Sk, left, top, paint?.Sk);
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            sk.DrawBitmap(bitmap.Sk, src.ToSk(), dst.ToSk(), paint?.Sk);
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
        {
            sk.DrawBitmap(bitmap.Sk, src.ToSk(), dst.ToSk(), paint?.Sk);
        }
    }
}
