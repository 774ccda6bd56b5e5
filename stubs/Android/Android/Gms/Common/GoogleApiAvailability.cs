// Stand-in for the Android host: Play services, reported as available.
using Android.Content;

namespace Android.Gms.Common
{
    /// <summary>
    /// Always reports success here; Android checks the Play services actually installed.
    /// </summary>
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }

        public bool IsUserResolvableError(int errorCode)
        {
            return false;
        }

        public string GetErrorString(int errorCode)
        {
            return "SERVICE_MISSING";
        }
    }
}
