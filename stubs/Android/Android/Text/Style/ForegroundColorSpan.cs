// Stand-in for the Android host: a colour span, which changes nothing here.
using Android.Graphics;

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Color color)
        {
        }
    }
}
