// Stand-in for the Android host: Android.App.Service, run by the host.
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    public enum StartCommandFlags
    {
        None = 0
    }

    public enum StopForegroundFlags
    {
        Remove = 1
    }

    public abstract class Service : ContextWrapper
    {
        private int foregroundId;

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual bool OnUnbind(Intent intent)
        {
            return false;
        }

        public virtual void OnRebind(Intent intent)
        {
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            Host.Notify(id.ToString(), notification);
        }

        public void StartForeground(int id, Notification notification, ForegroundService foregroundServiceType)
        {
            // The service type is ignored, where Android checks it against the types declared for
            // the service.
            StartForeground(id, notification);
        }

        public void StopForeground(StopForegroundFlags flags)
        {
            if (foregroundId != 0)
            {
                Host.CancelNotification(foregroundId.ToString());
            }
        }

        public void StopSelf()
        {
            Host.StopService(this);
        }
    }
}
