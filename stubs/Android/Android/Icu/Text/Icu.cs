// Stand-in for the Android host: Android.Icu.Text (named by using static only).
namespace Android.Icu.Text
{
    public sealed class CaseMap : Java.Lang.Object
    {
    }

    public sealed class ListFormatter : Java.Lang.Object
    {
    }
}
