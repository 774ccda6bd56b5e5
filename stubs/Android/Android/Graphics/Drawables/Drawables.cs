// Stand-in for the Android host: drawables; a PNG resource is drawn, anything else is a blank placeholder.
using System.IO;
using SkiaSharp;

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        private Rect bounds = new Rect();

        internal SKBitmap Image { get; set; }

        public virtual int IntrinsicWidth
        {
            // Without an image this stub gives 100, where Android's base Drawable gives -1 for no
            // intrinsic size.
            get { return Image != null ? Image.Width : 100; }
        }

        public virtual int IntrinsicHeight
        {
            get { return Image != null ? Image.Height : 100; }
        }

        internal static Drawable FromFile(string path)
        {
            Drawable drawable = new Drawable();
            if (path != null && (path.EndsWith(".png") || path.EndsWith(".jpg")))
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    drawable.Image = SKBitmap.Decode(fs);
                }
            }
            return drawable;
        }

        public void SetBounds(int left, int top, int right, int bottom)
        {
            bounds = new Rect(left, top, right, bottom);
        }

        public virtual void Draw(Canvas canvas)
        {
            if (Image != null)
            {
                canvas.Sk.DrawBitmap(Image, bounds.ToSk());
            }
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        /// <summary>
        /// Both setters are empty here, so nothing is drawn, unlike Android.
        /// </summary>
        public void SetColor(int argb)
        {
        }

        public void SetCornerRadius(float radius)
        {
        }
    }
}
