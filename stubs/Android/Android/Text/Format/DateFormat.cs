// Stand-in for the Android host: Android.Text.Format (named by a using alias only).
namespace Android.Text.Format
{
    public class DateFormat : Java.Lang.Object
    {
    }
}
