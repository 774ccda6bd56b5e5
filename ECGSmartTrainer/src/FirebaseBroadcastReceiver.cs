/*
 * Non-exported receiver for the "FIREBASE_MESSAGE_RECEIVED" action. It renews the chat only when
 * built with an activity that reports focus in the chat; otherwise broadcasts do nothing.
 */
using Android.App;
using Android.Content;

[BroadcastReceiver(Exported = false)]
[IntentFilter(new[] { "FIREBASE_MESSAGE_RECEIVED" })]
public class FirebaseBroadcastReceiver : BroadcastReceiver
{
    ISupportChatUpdate _activity;

    public FirebaseBroadcastReceiver() { }

    public FirebaseBroadcastReceiver(ISupportChatUpdate activity)
    {
        _activity = activity;
    }

    public override void OnReceive(Context context, Intent intent)
    {
        if (_activity != null && _activity.FocusInChat())
            _activity.RenewChat();
    }
}
