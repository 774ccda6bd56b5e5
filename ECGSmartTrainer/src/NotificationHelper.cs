/*
 * A singleton built on first use holds the application context, registers the notification
 * channels and builds the recording service's notifications. InitNotificationChannels must have
 * run on Android 8 and later before any of these notifications is shown, because each one names
 * the service channel. The three public builders only choose their text and target activity and
 * pass them to Make, which attaches a tap intent and returns the built Notification for the caller
 * to post.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Notification channels and the notifications of the recording service: preparing,
    /// recording (heart rate and duration) and finished. They all go to the service's channel
    /// REG_CHANNEL_ID; messages and reminders use the app channel DALNODEX_NOTIF.
    /// </summary>
    public class NotificationHelper
    {
        private static NotificationHelper instance;

        public static NotificationHelper Instance
        {
            get
            {
                // Created on first use with the application context, so the helper is not tied to
                // the lifetime of any activity.
                if (instance == null)
                    instance = new NotificationHelper(Application.Context);
                return instance;
            }
        }

        private readonly Context context;

        private NotificationHelper(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// From Android 12 a PendingIntent must state its mutability.
        /// </summary>
        public static PendingIntentFlags GetImmutableFlagIfItNeeded()
        {
            // Below Android 12 this returns no flag (0), so callers can always OR the result into
            // their other flags.
            return Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable : 0;
        }

        public void InitNotificationChannels()
        {
            // Channels exist only from Android 8; on older versions the channel id given to the
            // builder is ignored and nothing needs registering.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            NotificationManager manager = NotificationManager.FromContext(context);

            NotificationChannel appChannel = new NotificationChannel(MainActivity.NOTIFICATION_CHANNEL_ID,
                context.GetString(Resource.String.notification_channel_name), NotificationImportance.High);
            appChannel.EnableLights(true);
            // Creating a channel whose id already exists keeps the user's settings for it, so
            // calling this on every start does no harm.
            manager.CreateNotificationChannel(appChannel);

            NotificationChannel regChannel = new NotificationChannel(BluetoothDataService.REG_CHANNEL_ID,
                context.GetString(Resource.String.reg_notification_channel_name), NotificationImportance.High);
            manager.CreateNotificationChannel(regChannel);
        }

        private Notification Make(string title, string text, System.Type activity)
        {
            Intent intent = new Intent(context, activity);
            // With request code 0 and UpdateCurrent, every notification opening the same activity
            // shares one PendingIntent, and the latest intent replaces the earlier one.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.UpdateCurrent | GetImmutableFlagIfItNeeded());

            return new NotificationCompat.Builder(context, BluetoothDataService.REG_CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.ic_stat_notification_ecg)
                .SetColor(context.GetColor(Resource.Color.colorPrimary))
                .SetContentTitle(title)
                .SetContentText(text)
                .SetContentIntent(pendingIntent)
                .SetOnlyAlertOnce(true)
                .SetShowWhen(false)
                .Build();
        }

        /// <summary>
        /// The ongoing session: heart rate and duration as already formatted by the service.
        /// </summary>
        public Notification MakeRecordingNotification(string heartRate, string duration)
        {
            // The content string takes the heart rate first and the duration second as its format
            // arguments.
            return Make(context.GetString(Resource.String.string_reg_notification_title),
                context.GetString(Resource.String.string_reg_notification_content, heartRate, duration),
                typeof(TrainingActivity));
        }

        public Notification MakeRecordingFinishedNotification()
        {
            return Make(context.GetString(Resource.String.string_reg_notification_title),
                context.GetString(Resource.String.string_reg_notification_session_finished),
                typeof(TrainingActivity));
        }

        /// <summary>
        /// The service has started and the session is being prepared.
        /// </summary>
        public Notification MakeRegNotification()
        {
            return Make(context.GetString(Resource.String.string_reg_notification_title),
                context.GetString(Resource.String.string_reg_notification_preparing),
                typeof(PreparingActivity));
        }
    }
}
