// Stand-in for the Android host: AndroidX notification builders and manager, recorded by the host.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public abstract class Style : Java.Lang.Object
        {
        }

        public class InboxStyle : Style
        {
            internal readonly List<string> Lines = new List<string>();

            public InboxStyle AddLine(string cs)
            {
                Lines.Add(cs);
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            /// <summary>
            /// This and the other setters that only return this drop their values, which Android
            /// uses for icon, color, badge count, grouping and alerting.
            /// </summary>
            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetColor(int argb)
            {
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                return this;
            }

            public Builder SetNumber(int number)
            {
                return this;
            }

            /// <summary>
            /// Inbox lines are appended to the content text, while Android shows them as separate
            /// lines of an expanded view.
            /// </summary>
            public Builder SetStyle(Style style)
            {
                if (style is InboxStyle inbox && inbox.Lines.Count > 0)
                {
                    notification.Text = (notification.Text == null ? string.Empty : notification.Text + " | ") + string.Join(" / ", inbox.Lines);
                }
                return this;
            }

            public Builder SetGroup(string groupKey)
            {
                return this;
            }

            public Builder SetGroupSummary(bool isGroupSummary)
            {
                return this;
            }

            public Builder SetOnlyAlertOnce(bool onlyAlertOnce)
            {
                return this;
            }

            public Builder SetShowWhen(bool show)
            {
                return this;
            }

            /// <summary>
            /// Each call returns the same Notification object, while Android builds a new one.
            /// </summary>
            public Notification Build()
            {
                return notification;
            }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private static readonly NotificationManagerCompat instance = new NotificationManagerCompat();

        public static NotificationManagerCompat From(Context context)
        {
            return instance;
        }

        public void Notify(int id, Notification notification)
        {
            NotificationManager.Instance.Notify(id, notification);
        }

        public void Notify(string tag, int id, Notification notification)
        {
            NotificationManager.Instance.Notify(tag, id, notification);
        }

        public void Cancel(int id)
        {
            NotificationManager.Instance.Cancel(id);
        }

        public void Cancel(string tag, int id)
        {
            NotificationManager.Instance.Cancel(tag, id);
        }
    }
}
