// Stand-in for the Android host: Firebase messaging; push messages come from the host (Host.DeliverPushMessage).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = new Dictionary<string, string>(data);
        }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnDeletedMessages()
        {
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
