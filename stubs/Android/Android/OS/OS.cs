// Stand-in for the Android host: Android.OS bundles, messages, handlers and build info.
using System;
using System.Collections.Generic;
using Android.App;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                // Always API 33 here, so any check for O, P, S or Tiramisu passes.
                get { return BuildVersionCodes.Tiramisu; }
            }
        }
    }

    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public void PutBoolean(string key, bool value)
        {
            values[key] = value;
        }

        public void PutInt(string key, int value)
        {
            values[key] = value;
        }

        public void PutString(string key, string value)
        {
            values[key] = value;
        }

        public bool GetBoolean(string key)
        {
            return GetBoolean(key, false);
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            return values.TryGetValue(key, out object v) && v is bool b ? b : defaultValue;
        }

        public int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public string GetString(string key)
        {
            return values.TryGetValue(key, out object v) ? v as string : null;
        }
    }

    public sealed class Message : Java.Lang.Object
    {
        private Bundle data;

        public int What { get; set; }

        public int Arg1 { get; set; }

        public int Arg2 { get; set; }

        public Bundle Data
        {
            get { return data ?? (data = new Bundle()); }
            set { data = value; }
        }

        public static Message Obtain()
        {
            return new Message();
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Looper main = new Looper();

        public static Looper MainLooper
        {
            get { return main; }
        }

        public static Looper MyLooper()
        {
            return Host.IsUiThread ? main : null;
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        /// <summary>
        /// The looper is ignored; every handler posts to the host, as on the main looper.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            Host.Post(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Host.Post(action, delayMillis);
            return true;
        }

        public bool SendMessage(Message msg)
        {
            Host.Post(() => HandleMessage(msg), 0);
            return true;
        }

        public virtual void HandleMessage(Message msg)
        {
        }
    }

    public sealed class Messenger : Java.Lang.Object
    {
        private readonly Handler handler;

        public Messenger(Handler target)
        {
            handler = target;
        }

        public void Send(Message message)
        {
            handler.SendMessage(message);
        }
    }

    public class RemoteException : Android.Util.AndroidException
    {
    }

    public enum WakeLockFlags
    {
        Partial = 1
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            return new WakeLock();
        }

        public sealed class WakeLock : Java.Lang.Object
        {
            private bool counted = true;
            private int count;

            public bool IsHeld
            {
                get { return count > 0; }
            }

            public void SetReferenceCounted(bool value)
            {
                counted = value;
            }

            public void Acquire()
            {
                count = counted ? count + 1 : 1;
            }

            public void Release()
            {
                // Extra releases stop at zero here; Android throws when a counted lock is released
                // more often than acquired.
                count = counted ? Math.Max(0, count - 1) : 0;
            }
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                // A folder named external under the host's data directory, created on each access,
                // stands in for shared storage.
                string path = System.IO.Path.Combine(Host.DataDir, "external");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}
