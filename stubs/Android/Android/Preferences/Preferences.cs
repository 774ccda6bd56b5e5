// Stand-in for the Android host: Android.Preferences (named by using directives only).
namespace Android.Preferences
{
    public class RingtonePreference : Java.Lang.Object
    {
    }
}
