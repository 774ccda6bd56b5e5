// Stand-in for the Android host: Android.Icu.Util (named by a using directive only).
namespace Android.Icu.Util
{
    public sealed class ULocale : Java.Lang.Object
    {
    }
}
