using Android.App;
using Android.Content;
using Android.Net;
using Android.Util;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Lifecycle;


using System.Collections.Generic;
using System.Linq;

using Firebase.Messaging;
using Xamarin.Essentials;

using Newtonsoft.Json.Linq;
using System;

namespace ECGSmartTrainer
{
    [Service(Exported = false, Enabled = true), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";

        public const string FIREBASE_MESSAGE_RECEIVED = "FIREBASE_MESSAGE_RECEIVED";
        public const string CHAT_MESSAGE_TAG = "CHAT_MSG";
        public const string MESSAGES_NOTIFICATION_GROUP = "com.melravex.ecgsmarttrainer.CHAT_MSG_GROUP";
        private const int SUMMARY_ID = 0;

        public override void OnMessageReceived(RemoteMessage message)
        {
            // if payload contains data
            if (message.Data.Count > 0 && Course.CheckIsCourseLinked() && message.Data.ContainsKey("eventType"))
            {
                string eventType = message.Data["eventType"];
                switch (eventType)
                {
                    case "new":
                        {
                            // Any missing key or bad number or date in the payload throws here
                            // before anything is saved.
                            var chat_msg = new ChatMessage
                            {
                                Content = message.Data["content"],
                                ServerId = int.Parse(message.Data["id"]),
                                MessageType = int.Parse(message.Data["type"]),
                                PatientId = null,
                                UserId = 1,
                                IsRead = 0,
                                CreatedAt = DateTime.SpecifyKind(DateTime.Parse(message.Data["createdAt"]), DateTimeKind.Utc).ToLocalTime()
                            };
                            // The message is saved before deciding how to announce it, so the open
                            // chat screen can load it when the broadcast arrives.
                            Repository.SaveMessage(chat_msg);

                            //проверяем, открыт ли сейчас чат
                            if (Platform.CurrentActivity != null && Platform.CurrentActivity is ISupportChatUpdate && (Platform.CurrentActivity as AppCompatActivity).Lifecycle.CurrentState.IsAtLeast(Lifecycle.State.Resumed) && (Platform.CurrentActivity as ISupportChatUpdate).FocusInChat())
                            {
                                //если чат в фокусе, то отправляем брод каст о том, что получено новое сообщение
                                Intent intent = new Intent(FIREBASE_MESSAGE_RECEIVED);
                                // Limiting the broadcast to this package keeps other apps from
                                // receiving it.
                                intent.SetPackage(ApplicationContext.PackageName);
                                ApplicationContext.SendBroadcast(intent);
                            }
                            else
                            {
                                SendNotification(chat_msg.Content, chat_msg.ServerId);
                            }
                            break;
                        }
                    case "read":
                        {
                            //sample data: [2,3,4,8]
                            JArray ids = JArray.Parse(message.Data["ids"]);
                            var list = ids.ToObject<List<int>>();
                            Repository.SetReadFlagForMessages(list);
                            break;
                        }
                }
            }
        }

        public override void OnDeletedMessages()
        {
            base.OnDeletedMessages();
        }

        private void SendNotification(string messageBody, int message_id)
        {
            /*
             * HTML tags and strings are not supported. 
             * Exceeding the maximum character limit will cause the notification to not display. 
             * The maximum number of notifications that this API can generate is 50 notifications. 
             * Once this limit is exceeded, existing notification instances with the same label 
             * (call to Notify(string, int, Notification))
             * will be updated with new content until the user dismisses them. 
             * New instances will not be created. 
             * To guarantee that new instances are created, 
             * this method must be called with a different label, 
             * or Cancel(string, int) must be called for existing instances.
             */
            Intent intent = new Intent("com.melravex.ecgsmarttrainer.IncomingMessage", Android.Net.Uri.FromParts("content", "chat", message_id.ToString()), this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0/*Request code*/, intent,
                PendingIntentFlags.OneShot | PendingIntentFlags.CancelCurrent | NotificationHelper.GetImmutableFlagIfItNeeded());

            NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder(this, "DALNODEX_NOTIF");
            notificationBuilder.SetContentTitle(ApplicationContext.GetString(Resource.String.incoming_message))
                .SetSmallIcon(Resource.Drawable.notification_img)
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetShowWhen(false) //don't show timestamp
                .SetGroup(MESSAGES_NOTIFICATION_GROUP)
                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManager.FromContext(this);

            // Tag plus server id keys each notification, so a second push with the same id
            // replaces the old notification instead of adding one.
            notificationManager.Notify(CHAT_MESSAGE_TAG, message_id, notificationBuilder.Build());

            // The summary is rebuilt after every chat notification so its count and lines match
            // the unread messages in the repository.
            ChangeSummary();
        }

        // Rebuilds or removes the group summary from the unread messages in the repository, and
        // uses only the application context so callers outside the service can use it.
        public static void ChangeSummary()
        {
            var notificationManager = NotificationManager.FromContext(Android.App.Application.Context);

            var list = Repository.GetUnreadMessages();
            // With no unread messages the summary is cancelled and the method returns early, so an
            // empty inbox summary is never posted.
            if (list.Count == 0)
            {
                // The summary is posted without a tag, so it is cancelled without a tag too and
                // never clashes with the tagged chat notifications.
                notificationManager.Cancel(SUMMARY_ID);
                return;
            }

            //код взят отсюда https://developer.android.com/develop/ui/views/notifications/group
            NotificationCompat.InboxStyle inboxStyle = new NotificationCompat.InboxStyle();
            // At most six unread messages are shown as lines, while the count and number below
            // still show the full total; with 10 unread, 6 lines appear and the text says 10.
            int loopCount = Math.Min(list.Count, 6);
            for (int i = 0; i < loopCount; i++)
            {
                // Adds the line at the end
                inboxStyle.AddLine(list[i].Content);
            }

            // Create the grouped notification
            NotificationCompat.Builder summaryNotification = new NotificationCompat.Builder(Android.App.Application.Context, "DALNODEX_NOTIF");
            summaryNotification
                //Set content title
                .SetContentTitle("Группа сообщений")
                //Set content text
                .SetContentText($"Непрочитанных сообщений: {list.Count}")
                //Sets the big number that displays in the right-hand side of the notification
                .SetNumber(list.Count)
                //Set notification icon
                .SetSmallIcon(Resource.Drawable.notification_img)
                //Add inbox style summary
                .SetStyle(inboxStyle)
                //Specifies which group this notification belongs to
                .SetGroup(MESSAGES_NOTIFICATION_GROUP)
                //Specifies that this notification is a summary for a group of notifications
                .SetGroupSummary(true)
                //При добавлении нового уведомления в группу, оно "всплывает" из-за старого.
                //Работу со звуком, вибрацией и миганием индикатора можно отключить, если указать FLAG_ONLY_ALERT_ONCE.
                //С помощью этого флага выбранная опция действует только при создании нового уведомления,
                //а при обновлении существующего, будет игнорироваться (но не из-за того, что при обновлении создаётся новый экземпляр уведомления).
                .SetOnlyAlertOnce(true);

            notificationManager.Notify(SUMMARY_ID, summaryNotification.Build());
        }

        public static void CancelAllNotifications()
        {
            var manager = NotificationManager.FromContext(Android.App.Application.Context);
            manager.CancelAll();
        }

        // The token is stored first so that it is still there to send later if the immediate send
        // fails or no course is linked yet.
        public override async void OnNewToken(string token)
        {
            Log.Debug(TAG, "FCM token received");
            //запоминаем токен в Preferences (чтобы можно было его передать на сервер при первом входе после установки)
            Preferences.Set(Resources.GetText(Resource.String.fcm_token_pref), token);
            try
            {
                //если приложение уже привязано к аккаунту на сервере, то пробуем сразу отправить новый токен
                if (Course.CheckIsCourseLinked())
                {
                    await Course.SendFirebaseToken();
                }
            }
            catch (System.Exception e)
            {
                // Send failures are only logged, because an exception escaping an async void
                // method would crash the process.
                Log.Error(TAG, e.Message);
            }
        }

        private void SendRegistrationToServer(string token)
        {
            Log.Debug(TAG, "Successful registration of ID");
        }
    }
}
