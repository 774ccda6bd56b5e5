// Stand-in for the Android host: Android.Provider settings action names.
namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public static class InterfaceConsts
        {
            public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        }
    }
}
