// Stand-in for the Android host: notifications, pending intents and alarms, recorded by the host.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public PendingIntent ContentIntent { get; set; }

        public override string ToString()
        {
            return Title + (string.IsNullOrEmpty(Text) ? string.Empty : " | " + Text);
        }
    }

    public enum NotificationImportance
    {
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            // The importance is dropped, and CreateNotificationChannel keeps nothing, unlike
            // Android 8 and later, which registers the channel with the system.
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public int LightColor { get; set; }

        public void EnableLights(bool lights)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        public static NotificationManager FromContext(Context context)
        {
            return Instance;
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
            Host.Notify(id.ToString(), notification);
        }

        public void Notify(string tag, int id, Notification notification)
        {
            Host.Notify(tag + "/" + id, notification);
        }

        public void Cancel(int id)
        {
            Host.CancelNotification(id.ToString());
        }

        public void Cancel(string tag, int id)
        {
            Host.CancelNotification(tag + "/" + id);
        }

        public void CancelAll()
        {
            Host.CancelNotification(null);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly List<PendingIntent> existing = new List<PendingIntent>();

        private readonly bool broadcast;
        private readonly int requestCode;

        private PendingIntent(bool broadcast, int requestCode, Intent intent)
        {
            this.broadcast = broadcast;
            this.requestCode = requestCode;
            Intent = intent;
        }

        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(false, requestCode, intent, flags);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(true, requestCode, intent, flags);
        }

        private static PendingIntent Get(bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (existing)
            {
                // Matches on kind, request code, action and component only, where Android also
                // compares data and categories; OneShot and Immutable are ignored, and
                // UpdateCurrent swaps in the whole new intent where Android replaces only its
                // extras.
                PendingIntent found = existing.Find(p => p.broadcast == broadcast && p.requestCode == requestCode
                    && p.Intent.Action == intent.Action && p.Intent.ComponentType == intent.ComponentType);
                if (found != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
                {
                    existing.Remove(found);
                    found = null;
                }
                if (found != null || (flags & PendingIntentFlags.NoCreate) != 0)
                {
                    if (found != null && (flags & PendingIntentFlags.UpdateCurrent) != 0)
                    {
                        found.Intent = intent;
                    }
                    return found;
                }
                PendingIntent created = new PendingIntent(broadcast, requestCode, intent);
                existing.Add(created);
                return created;
            }
        }

        /// <summary>Fires the intent, as the system does when an alarm or a notification goes off.</summary>
        public void Send()
        {
            if (broadcast)
            {
                Host.SendBroadcast(Intent);
            }
            else
            {
                Host.StartActivity(Intent, null);
            }
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0
    }

    public class AlarmManager : Java.Lang.Object
    {
        public const long IntervalDay = 86400000L;

        internal static readonly AlarmManager Instance = new AlarmManager();

        internal readonly List<PendingIntent> Alarms = new List<PendingIntent>();

        /// <summary>
        /// No timer is set and the type is ignored: the alarm is kept in a list and noted in the
        /// host's record, and goes off only when the host fires alarms.
        /// </summary>
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Alarms.Remove(operation);
            Alarms.Add(operation);
            Host.Record("alarm set: " + DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).LocalDateTime + " every " + intervalMillis / 1000 + " s");
        }

        public void Cancel(PendingIntent operation)
        {
            Alarms.Remove(operation);
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }
}
