// Stand-in for the Android host: AndroidX context helpers and the file provider.
using Android.Content;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public const int ReceiverNotExported = 4;

        public static int GetColor(Context context, int id)
        {
            return context.GetColor(id);
        }

        public static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter, int flags)
        {
            return context.RegisterReceiver(receiver, filter, (ReceiverFlags)flags);
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // Only the file name is kept; Android maps the path through configured roots.
            return Android.Net.Uri.Parse("content://" + authority + "/" + System.IO.Path.GetFileName(file.Path));
        }
    }
}
