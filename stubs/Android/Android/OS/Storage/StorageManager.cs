// Stand-in for the Android host: Android.OS.Storage.StorageManager action name.
namespace Android.OS.Storage
{
    public class StorageManager : Java.Lang.Object
    {
        public const string ActionManageStorage = "android.os.storage.action.MANAGE_STORAGE";
    }
}
