/*
 * Schedules a daily wake-up alarm that broadcasts a training-reminder action, and turns each such
 * broadcast into a notification when a session is planned for the day. ScheduleAlarms and
 * ClearAlarms build the same explicit broadcast intent with request code 0, so the PendingIntent
 * one creates is the one the other finds and cancels. When the alarm fires, OnReceive asks Course
 * for today's planned session and, if there is one, MakeNotification posts it under
 * REMINDER_NOTIFICATION_ID. ClearNotifications removes the notification by that same id.
 */
using System;
using Android.Content;
using Android.OS;
using Android.App;
using static Android.Manifest;
using AndroidX.Core.App;
using Android.Content.PM;
using Android.Icu.Util;
using Android.Locations;
using static Android.App.ActivityManager;

namespace ECGSmartTrainer
{
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { "com.melravex.ecgsmarttrainer.TrainingReminder" })]
    public class AlarmReceiver : BroadcastReceiver
    {
        // Shared id for the reminder notification: each new post replaces the previous one, and
        // ClearNotifications cancels by this id.
        public static int REMINDER_NOTIFICATION_ID = 6563;

        public override void OnReceive(Context context, Intent intent)
        {
            // Other actions are ignored, and nothing is posted unless Course reports a session
            // planned for today.
            if (intent.Action == "com.melravex.ecgsmarttrainer.TrainingReminder")
            {
                var trainingPlannedToday = Course.SessionPlannedForToday();
                if (trainingPlannedToday != null)
                {
                    MakeNotification(context, trainingPlannedToday);
                }
            }
        }

        private void MakeNotification(Context context, Training plannedSession)
        {
            var intent = new Intent(context, typeof(MainActivity));
            // Tapping the notification opens MainActivity, and SetAutoCancel below dismisses it on
            // that tap.
            var pendingIntent = PendingIntent.GetActivity(context, 0, intent, NotificationHelper.GetImmutableFlagIfItNeeded());
            var builder = new NotificationCompat.Builder(context, "DALNODEX_NOTIF")
                .SetSmallIcon(Resource.Drawable.logo)
                .SetColor(context.GetColor(Resource.Color.dalnodexNotificationColor))
                .SetContentTitle(AppResources.Get(context, Resource.String.app_needs_to_make_session))
                .SetContentText(plannedSession.Description)
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true);

            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);
            notificationManager.Notify(REMINDER_NOTIFICATION_ID, builder.Build());
        }


        public static void ScheduleAlarms(Context context, bool debug = false)
        {
            Intent intent = new Intent("com.melravex.ecgsmarttrainer.TrainingReminder", null, context, typeof(AlarmReceiver))
				.SetPackage(context.PackageName);
            // NoCreate only looks up an existing matching PendingIntent and returns null if there
            // is none. A non-null result outside debug mode means the alarm is already scheduled,
            // so the method returns without rescheduling.
            PendingIntent pending = PendingIntent.GetBroadcast(context, 0, intent, PendingIntentFlags.NoCreate | PendingIntentFlags.UpdateCurrent | NotificationHelper.GetImmutableFlagIfItNeeded());

            if (pending != null && debug == false)
                return;

            // This second lookup omits NoCreate, so it creates or updates the PendingIntent that
            // the alarm will fire.
            pending = PendingIntent.GetBroadcast(context, 0, intent, PendingIntentFlags.UpdateCurrent | NotificationHelper.GetImmutableFlagIfItNeeded());
            AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);

            DateTime nowLocalTime = DateTime.Now;
            DateTime trainingRemidnerNotificationTime;
            // Debug mode fires one minute from now, so the reminder can be tested without waiting
            // for the next morning.
            if (debug)
                trainingRemidnerNotificationTime = nowLocalTime.AddMinutes(1);
            else
            {
                // From 10:00 on, the first trigger is 09:00 tomorrow; before 10:00 it is 09:00
                // today. For example, at 10:15 on the 3rd the trigger is 09:00 on the 4th, and at
                // 08:30 it is 09:00 the same day.
                if (nowLocalTime.Hour >= 10)
                {
                    trainingRemidnerNotificationTime = nowLocalTime.AddDays(1);
                    trainingRemidnerNotificationTime = new DateTime(trainingRemidnerNotificationTime.Year, trainingRemidnerNotificationTime.Month, trainingRemidnerNotificationTime.Day, 9, 0, 0);
                }
                else
                    trainingRemidnerNotificationTime = new DateTime(nowLocalTime.Year, nowLocalTime.Month, nowLocalTime.Day, 9, 0, 0);
            }

            // AlarmManager takes wall-clock time as milliseconds since the Unix epoch. The local
            // target is therefore converted to UTC and measured from 1970-01-01 UTC; totalsec
            // holds that millisecond count.
            DateTime mbaseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan diffTime = trainingRemidnerNotificationTime.ToUniversalTime().Subtract(mbaseTime);

            long totalsec = (long)diffTime.TotalMilliseconds;
            // RtcWakeup wakes the device at that time, and the alarm then repeats every day.
            alarmManager.SetRepeating(AlarmType.RtcWakeup, totalsec, AlarmManager.IntervalDay, pending);
            
        }

        public static void ClearNotifications(Context context)
        {
            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);
            notificationManager.Cancel(REMINDER_NOTIFICATION_ID);
        }

        public static void ClearAlarms(Context context)
        {
            Intent alarmIntent = new Intent("com.melravex.ecgsmarttrainer.TrainingReminder", null, context, typeof(AlarmReceiver))
                .SetPackage(context.PackageName);
            // With NoCreate the lookup returns null when no reminder alarm was scheduled, so only
            // an existing alarm is cancelled. The posted reminder is removed in either case.
            PendingIntent pending = PendingIntent.GetBroadcast(context, 0, alarmIntent, PendingIntentFlags.NoCreate | PendingIntentFlags.CancelCurrent | NotificationHelper.GetImmutableFlagIfItNeeded());
            if (pending != null)
            {
                AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                alarmManager.Cancel(pending);
            }
            ClearNotifications(context);
        }
    }
}
