// Stand-in for the Android host: Android.Webkit (named by a using directive only).
namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
    }
}
