// Stand-in for the Android host: Android.Content.Context and ContextWrapper, served by the host.
using System;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string BluetoothService = "bluetooth";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string WindowService = "window";

        public virtual Context ApplicationContext
        {
            get { return Host.AppContext; }
        }

        public virtual string PackageName
        {
            get { return Host.PackageName; }
        }

        public virtual Resources Resources
        {
            get { return Resources.Instance; }
        }

        public virtual AssetManager Assets
        {
            get { return AssetManager.Instance; }
        }

        public virtual PackageManager PackageManager
        {
            get { return PackageManager.Instance; }
        }

        public virtual Java.IO.File FilesDir
        {
            get
            {
                string path = System.IO.Path.Combine(Host.DataDir, "files");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        public string GetText(int resId)
        {
            return Resources.GetText(resId);
        }

        public Color GetColor(int id)
        {
            return Resources.GetColor(id, null);
        }

        public Drawable GetDrawable(int id)
        {
            return Resources.GetDrawable(id, null);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return Host.GetSystemService(this, name);
        }

        /// <summary>
        /// A permission counts as granted unless the host refuses it, whatever the manifest
        /// declares.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission)
        {
            return Host.IsRefused(permission) ? Permission.Denied : Permission.Granted;
        }

        public virtual void StartActivity(Intent intent)
        {
            Host.StartActivity(intent, null);
        }

        public virtual ComponentName StartService(Intent service)
        {
            return Host.StartService(service);
        }

        public virtual ComponentName StartForegroundService(Intent service)
        {
            // Runs exactly as StartService, with no deadline for calling StartForeground, which
            // Android enforces.
            return Host.StartService(service);
        }

        public virtual bool StopService(Intent name)
        {
            return Host.StopService(name);
        }

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            return Host.BindService(service, conn, flags);
        }

        public virtual void UnbindService(IServiceConnection conn)
        {
            Host.UnbindService(conn);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Host.SendBroadcast(intent);
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Host.RegisterReceiver(receiver, filter);
            // Always null and the flags are ignored, where Android returns the current sticky
            // broadcast that matches the filter, if any.
            return null;
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ReceiverFlags flags)
        {
            Host.RegisterReceiver(receiver, filter);
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Host.UnregisterReceiver(receiver);
        }
    }

    public class ContextWrapper : Context
    {
        public virtual Context BaseContext
        {
            // Always the application context, where Android returns the context the wrapper was
            // built around.
            get { return Host.AppContext; }
        }
    }

    public enum ReceiverFlags
    {
        Exported = 2,
        NotExported = 4
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1
    }

    public enum TrimMemory
    {
        Complete = 80
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, Android.OS.IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
