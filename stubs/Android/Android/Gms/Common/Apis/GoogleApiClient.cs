// Stand-in for the Android host: Android.Gms.Common.Apis (named by using static only).
namespace Android.Gms.Common.Apis
{
    public abstract class GoogleApiClient : Java.Lang.Object
    {
    }
}
