// Stand-in for the Android host: the small host that runs the app's components and serves the start and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Bluetooth;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// Stands in for the Android system within one process. Activities, services and broadcasts are
    /// started by posting actions to one shared queue, and nothing on that queue runs until Pump,
    /// Wait or one of the simulated user or device actions drains it on the calling thread. The
    /// activity back stack is one list whose last live entry is on top. Services sit in a map keyed
    /// by their type. Dialogs sit in a list whose last entry is shown, and these collections are
    /// changed under one lock. A caller launches the MainLauncher activity and then taps, types or
    /// presses Back by view id name. It reads the outcome as text from Screen, which also prints
    /// the Records added since the previous call.
    /// </summary>
    public static class Host
    {
        private sealed class Posted
        {
            public long Due;
            public long Seq;
            public Action Action;
        }

        private sealed class ServiceRecord
        {
            public Service Service;
            public IBinder Binder;
            public bool Started;
            public bool RebindWanted;
            public Intent BindIntent;
            public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
        }

        private static readonly object gate = new object();
        private static readonly List<Posted> queue = new List<Posted>();
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private static long seq;
        private static Thread uiThread;
        private static Application app;
        private static Assembly appAssembly;
        private static string dataDir;
        private static int startId;
        private static int recordsShown;

        private static readonly List<Activity> activities = new List<Activity>();
        private static readonly List<Dialog> dialogs = new List<Dialog>();
        private static readonly Dictionary<System.Type, ServiceRecord> services = new Dictionary<System.Type, ServiceRecord>();
        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        private static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();

        /// <summary>What the app showed outside its views: toasts, notifications, dialogs, started activities.</summary>
        public static readonly List<string> Records = new List<string>();

        public static string PackageName { get; set; } = "com.melravex.ecgsmarttrainer";

        public static string VersionName { get; set; } = "1.0";

        /// <summary>The phone's free storage, when a caller sets it; otherwise the disk's.</summary>
        public static long? FreeStorageBytes { get; set; }

        /// <summary>The folder for preferences and files: ECG_DATA_DIR, or ./data.</summary>
        public static string DataDir
        {
            get
            {
                if (dataDir == null)
                {
                    string dir = System.Environment.GetEnvironmentVariable("ECG_DATA_DIR");
                    dataDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "data" : dir);
                    Directory.CreateDirectory(dataDir);
                }
                return dataDir;
            }
            set
            {
                dataDir = Path.GetFullPath(value);
                Directory.CreateDirectory(dataDir);
            }
        }

        /// <summary>The app's assembly; set by Launch, otherwise the loaded assembly with ECGSmartTrainer.Resource.</summary>
        public static Assembly AppAssembly
        {
            get
            {
                if (appAssembly == null)
                {
                    appAssembly = AppDomain.CurrentDomain.GetAssemblies()
                        .FirstOrDefault(a => a.GetType("ECGSmartTrainer.Resource", false) != null);
                }
                return appAssembly;
            }
            set { appAssembly = value; }
        }

        /// <summary>The Resources folder copied next to the app's assembly.</summary>
        public static string ResourcesDir
        {
            get
            {
                string location = AppAssembly?.Location;
                string dir = string.IsNullOrEmpty(location) ? System.AppContext.BaseDirectory : Path.GetDirectoryName(location);
                return Path.Combine(dir, "Resources");
            }
        }

        public static Context AppContext
        {
            get
            {
                lock (gate)
                {
                    return app ?? (app = new Application());
                }
            }
        }

        internal static bool IsUiThread
        {
            // Until some thread pumps or launches, every thread counts as the UI thread; Android
            // has one fixed main thread from the start.
            get { return uiThread == null || uiThread == Thread.CurrentThread; }
        }

        public static Activity CurrentActivity
        {
            get
            {
                lock (gate)
                {
                    return activities.LastOrDefault(a => a.State != Activity.Stage.Destroyed);
                }
            }
        }

        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (gate)
                {
                    return activities.ToList();
                }
            }
        }

        internal static bool HasOpenDialog
        {
            get
            {
                lock (gate)
                {
                    return dialogs.Count > 0;
                }
            }
        }

        public static void Record(string text)
        {
            lock (gate)
            {
                Records.Add(text);
            }
        }

        /// <summary>The notifications now shown, by id (or tag/id), with their text.</summary>
        public static readonly Dictionary<string, string> Notifications = new Dictionary<string, string>();

        /// <summary>Shows or updates a notification; a new one, or one whose text changed, is recorded.</summary>
        internal static void Notify(string key, Notification notification)
        {
            string text = notification.ToString();
            lock (gate)
            {
                if (!Notifications.TryGetValue(key, out string shown) || shown != text)
                {
                    Records.Add("notification " + key + ": " + text);
                }
                Notifications[key] = text;
                shownNotifications[key] = notification;
            }
        }

        private static readonly Dictionary<string, Notification> shownNotifications = new Dictionary<string, Notification>();

        /// <summary>Taps a shown notification (by its key in Notifications): its content intent is sent.</summary>
        public static void TapNotification(string key)
        {
            Notification notification;
            lock (gate)
            {
                notification = Notifications.ContainsKey(key) ? shownNotifications[key] : throw new InvalidOperationException("No notification " + key);
            }
            notification.ContentIntent?.Send();
            Pump();
        }

        internal static void CancelNotification(string key)
        {
            lock (gate)
            {
                if (key == null)
                {
                    Notifications.Clear();
                }
                else if (Notifications.Remove(key))
                {
                    Records.Add("notification " + key + " cancelled");
                }
            }
        }

        // ---- the UI queue ----

        /// <summary>The UI thread's context, as Android's main looper gives one: a callback posted to it runs on the UI queue.</summary>
        private sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Host.Post(() => d(state), 0);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        private static readonly UiSynchronizationContext uiContext = new UiSynchronizationContext();

        /// <summary>The calling thread becomes the UI thread, with the UI thread's context.</summary>
        private static void BecomeUiThread()
        {
            uiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(uiContext);
        }

        public static void Post(Action action, long delayMillis)
        {
            lock (gate)
            {
                queue.Add(new Posted { Due = clock.ElapsedMilliseconds + Math.Max(0, delayMillis), Seq = seq++, Action = action });
            }
        }

        /// <summary>Runs every posted action that is due, on the calling thread, which becomes the UI thread.</summary>
        public static int Pump()
        {
            BecomeUiThread();
            int ran = 0;
            // Unlike Android's looper, nothing runs by itself: posted actions wait until a caller
            // pumps. One call runs at most 100000 of them, ordered by due time and then by posting
            // order, and the screen is laid out before each one.
            while (ran < 100000)
            {
                Posted next;
                lock (gate)
                {
                    long now = clock.ElapsedMilliseconds;
                    next = queue.Where(p => p.Due <= now).OrderBy(p => p.Due).ThenBy(p => p.Seq).FirstOrDefault();
                    if (next == null)
                    {
                        break;
                    }
                    queue.Remove(next);
                }
                LayOutScreen();
                next.Action();
                ran++;
            }
            LayOutScreen();
            return ran;
        }

        /// <summary>Lays out the shown activity and dialog at the screen's size, as Android does before the next message.</summary>
        private static void LayOutScreen()
        {
            Android.Util.DisplayMetrics screen = Android.Content.Res.Resources.Instance.DisplayMetrics;
            CurrentActivity?.ContentView?.LayoutTree(screen.WidthPixels, screen.HeightPixels);
            TopDialog?.ContentView?.LayoutTree(screen.WidthPixels, screen.HeightPixels);
        }

        /// <summary>Pumps the UI queue for the given time.</summary>
        public static void Wait(int millis)
        {
            long end = clock.ElapsedMilliseconds + millis;
            do
            {
                Pump();
                Thread.Sleep(10);
            }
            while (clock.ElapsedMilliseconds < end);
            Pump();
        }

        public static void RunPending()
        {
            Pump();
        }

        // ---- activities ----

        /// <summary>The assembly's types that the runtime can load (a type with an invalid layout is left out).</summary>
        public static System.Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        /// <summary>Starts the activity marked MainLauncher = true in the assembly, as the launcher would.</summary>
        public static Activity Launch(Assembly assembly)
        {
            AppAssembly = assembly;
            BecomeUiThread();
            System.Type launcher = LoadableTypes(assembly).FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                throw new InvalidOperationException("No activity with MainLauncher = true in " + assembly.GetName().Name);
            }
            Intent intent = new Intent(AppContext, launcher);
            intent.Action = "android.intent.action.MAIN";
            StartActivity(intent, null);
            Pump();
            return CurrentActivity;
        }

        internal static void StartActivity(Intent intent, Activity caller)
        {
            StartActivity(intent, caller, -1, null);
        }

        internal static void StartActivity(Intent intent, Context caller, int requestCode, Action<int, Result, Intent> resultTarget)
        {
            Post(() => DoStartActivity(intent, requestCode, resultTarget), 0);
        }

        private static void DoStartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultTarget)
        {
            System.Type type = intent.ComponentType;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                // A target with no Activity type is only recorded, and a caller waiting for a
                // result gets Canceled at once. Android would instead open another app's activity
                // or throw ActivityNotFoundException.
                Record("external activity: " + intent);
                if (resultTarget != null && requestCode >= 0)
                {
                    resultTarget(requestCode, Result.Canceled, null);
                }
                return;
            }

            Activity top = CurrentActivity;
            ActivityAttribute attr = type.GetCustomAttribute<ActivityAttribute>();
            Activity existing;
            lock (gate)
            {
                existing = activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing && a.State != Activity.Stage.Destroyed);
            }
            // Only the SingleTask launch mode and the SingleTop intent flag are honored here. A
            // SingleTop launch mode on the attribute, or flags such as ClearTop, change nothing,
            // unlike on Android.
            bool singleTask = attr != null && attr.LaunchMode == Android.Content.PM.LaunchMode.SingleTask;
            bool singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0;
            if (existing != null && (singleTask || (singleTop && existing == top)))
            {
                List<Activity> above;
                lock (gate)
                {
                    above = activities.Skip(activities.IndexOf(existing) + 1).ToList();
                }
                if (existing == top)
                {
                    existing.PerformPause();
                    existing.PerformNewIntent(intent);
                    existing.PerformResume();
                    return;
                }
                top?.PerformPause();
                existing.PerformNewIntent(intent);
                existing.PerformStart(true);
                existing.PerformResume();
                foreach (Activity a in Enumerable.Reverse(above))
                {
                    a.IsFinishing = true;
                    Destroy(a);
                }
                return;
            }

            top?.PerformPause();
            Activity activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.RequestCode = requestCode;
            activity.ResultTarget = resultTarget;
            lock (gate)
            {
                activities.Add(activity);
            }
            Record("activity started: " + type.Name);
            activity.PerformCreate(null);
            activity.PerformStart(false);
            activity.PerformResume();
            if (top != null && top.State == Activity.Stage.Paused)
            {
                top.PerformStop();
            }
        }

        internal static void FinishActivity(Activity activity)
        {
            if (activity.IsFinishing)
            {
                return;
            }
            activity.IsFinishing = true;
            Post(() =>
            {
                bool wasTop = CurrentActivity == activity;
                if (activity.State == Activity.Stage.Resumed)
                {
                    activity.PerformPause();
                }
                lock (gate)
                {
                    activities.Remove(activity);
                }
                Record("activity finished: " + activity.GetType().Name);
                // As on Android: the activity below is started, then gets the result, then is
                // resumed, unless it finished itself in OnActivityResult.
                Activity next = CurrentActivity;
                bool showNext = wasTop && next != null && next.State != Activity.Stage.Resumed;
                if (showNext && next.State == Activity.Stage.Stopped)
                {
                    next.PerformStart(true);
                }
                if (activity.ResultTarget != null && activity.RequestCode >= 0)
                {
                    activity.ResultTarget(activity.RequestCode, activity.ResultCode, activity.ResultData);
                }
                if (showNext && !next.IsFinishing && next.State != Activity.Stage.Resumed)
                {
                    next.PerformResume();
                }
                Destroy(activity);
            }, 0);
        }

        private static void Destroy(Activity activity)
        {
            if (activity.State == Activity.Stage.Resumed)
            {
                activity.PerformPause();
            }
            if (activity.State == Activity.Stage.Paused || activity.State == Activity.Stage.Started)
            {
                activity.PerformStop();
            }
            if (activity.State != Activity.Stage.Destroyed)
            {
                activity.PerformDestroy();
            }
            lock (gate)
            {
                activities.Remove(activity);
                dialogs.RemoveAll(d => d.Context == activity);
            }
        }

        internal static void RecreateActivity(Activity activity)
        {
            Post(() =>
            {
                // An activity that is gone is not made again, as on Android.
                lock (gate)
                {
                    if (!activities.Contains(activity))
                    {
                        return;
                    }
                }
                Bundle state = activity.PerformSaveInstanceState();
                Activity created = (Activity)Activator.CreateInstance(activity.GetType(), true);
                created.Intent = activity.Intent;
                lock (gate)
                {
                    activities[activities.IndexOf(activity)] = created;
                }
                Destroy(activity);
                created.PerformCreate(state);
                created.PerformStart(false);
                created.PerformResume();
            }, 0);
        }

        // ---- services ----

        private static ServiceRecord GetService(System.Type type, bool create)
        {
            ServiceRecord record;
            lock (gate)
            {
                if (services.TryGetValue(type, out record) || !create)
                {
                    return record;
                }
                record = new ServiceRecord { Service = (Service)Activator.CreateInstance(type, true) };
                services[type] = record;
            }
            record.Service.OnCreate();
            return record;
        }

        internal static ComponentName StartService(Intent intent)
        {
            Post(() =>
            {
                ServiceRecord record = GetService(intent.ComponentType, true);
                record.Started = true;
                // One counter numbers the starts of all services together, where Android numbers
                // each service's starts on its own.
                record.Service.OnStartCommand(intent, StartCommandFlags.None, Interlocked.Increment(ref startId));
            }, 0);
            return intent.Component;
        }

        internal static bool StopService(Intent intent)
        {
            Post(() =>
            {
                ServiceRecord record = GetService(intent.ComponentType, false);
                if (record != null)
                {
                    record.Started = false;
                    DestroyIfUnused(record);
                }
            }, 0);
            return true;
        }

        internal static void StopService(Service service)
        {
            StopService(new Intent(AppContext, service.GetType()));
        }

        internal static bool BindService(Intent intent, IServiceConnection conn, Bind flags)
        {
            Post(() =>
            {
                ServiceRecord record = GetService(intent.ComponentType, (flags & Bind.AutoCreate) != 0);
                if (record == null)
                {
                    return;
                }
                if (record.Binder == null)
                {
                    // One binder is kept per service and handed to every later bind whatever its
                    // intent, where Android calls OnBind once for each distinct intent.
                    record.Binder = record.Service.OnBind(intent);
                }
                else if (record.Connections.Count == 0 && record.RebindWanted)
                {
                    record.Service.OnRebind(intent);
                }
                record.BindIntent = intent;
                record.Connections.Add(conn);
                conn.OnServiceConnected(intent.Component, record.Binder);
            }, 0);
            return true;
        }

        internal static void UnbindService(IServiceConnection conn)
        {
            Post(() =>
            {
                ServiceRecord record;
                lock (gate)
                {
                    record = services.Values.FirstOrDefault(r => r.Connections.Contains(conn));
                }
                // A connection that was never bound is ignored here, where Android's unbindService
                // throws IllegalArgumentException.
                if (record == null)
                {
                    return;
                }
                record.Connections.Remove(conn);
                if (record.Connections.Count == 0)
                {
                    record.RebindWanted = record.Service.OnUnbind(record.BindIntent);
                    DestroyIfUnused(record);
                }
            }, 0);
        }

        private static void DestroyIfUnused(ServiceRecord record)
        {
            if (record.Started || record.Connections.Count > 0)
            {
                return;
            }
            lock (gate)
            {
                services.Remove(record.Service.GetType());
            }
            record.Service.OnDestroy();
            // A destroyed service's foreground notification goes with it.
            record.Service.StopForeground(StopForegroundFlags.Remove);
        }

        // ---- broadcasts ----

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (gate)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (gate)
            {
                if (receivers.RemoveAll(r => r.Key == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        internal static void SendBroadcast(Intent intent)
        {
            Post(() =>
            {
                List<BroadcastReceiver> targets = new List<BroadcastReceiver>();
                if (intent.ComponentType != null)
                {
                    targets.Add((BroadcastReceiver)Activator.CreateInstance(intent.ComponentType, true));
                }
                else
                {
                    lock (gate)
                    {
                        // Registered receivers are matched on the action alone; the filter's
                        // categories, data and permissions are not checked as Android would check
                        // them.
                        targets.AddRange(receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key));
                    }
                    foreach (System.Type type in ManifestReceivers(intent.Action))
                    {
                        targets.Add((BroadcastReceiver)Activator.CreateInstance(type, true));
                    }
                }
                foreach (BroadcastReceiver receiver in targets)
                {
                    receiver.OnReceive(AppContext, intent);
                }
            }, 0);
        }

        private static IEnumerable<System.Type> ManifestReceivers(string action)
        {
            if (AppAssembly == null || action == null)
            {
                return Enumerable.Empty<System.Type>();
            }
            return LoadableTypes(AppAssembly).Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
                && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null) != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
        }

        /// <summary>Permissions the user refuses: not granted, and refused when the app asks.</summary>
        public static readonly HashSet<string> RefusedPermissions = new HashSet<string>();

        internal static bool IsRefused(string permission)
        {
            lock (gate)
            {
                return RefusedPermissions.Contains(permission);
            }
        }

        /// <summary>The phone's network comes or goes; the app's network callbacks hear of it.</summary>
        public static void SetNetworkConnected(bool connected)
        {
            Android.Net.ConnectivityManager.SetConnected(connected);
            Pump();
        }

        /// <summary>Fires every alarm the app has set, as the alarm clock would.</summary>
        public static void FireAlarms()
        {
            foreach (PendingIntent alarm in AlarmManager.Instance.Alarms.ToList())
            {
                alarm.Send();
            }
            Pump();
        }

        // ---- system services ----

        internal static Java.Lang.Object GetSystemService(Context context, string name)
        {
            if (name == Context.LayoutInflaterService)
            {
                return LayoutInflater.From(context);
            }
            lock (gate)
            {
                if (!systemServices.TryGetValue(name, out Java.Lang.Object service))
                {
                    service = CreateSystemService(name);
                    systemServices[name] = service;
                }
                return service;
            }
        }

        private static Java.Lang.Object CreateSystemService(string name)
        {
            switch (name)
            {
                case Context.AlarmService:
                    return AlarmManager.Instance;
                case Context.NotificationService:
                    return NotificationManager.Instance;
                case Context.PowerService:
                    return new PowerManager();
                case Context.BluetoothService:
                    return new BluetoothManager();
                case Context.LocationService:
                    return LocationManager.Instance;
                case Context.AudioService:
                    return new Android.Media.AudioManager();
                case Context.ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                case Context.InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case Context.WindowService:
                    return new WindowManager();
                default:
                    return null;
            }
        }

        // ---- devices and messages from outside ----

        /// <summary>Pairs a Bluetooth device: BondedDevices lists it, and a socket to its address talks to the stream that connect returns.</summary>
        public static void AddBluetoothDevice(string name, string address, Func<Stream> connect)
        {
            BluetoothAdapter.AddBonded(new BluetoothDevice(name, address, connect));
        }

        /// <summary>Delivers a position fix to the listeners the app registered with LocationManager.</summary>
        public static void DeliverLocation(Location location)
        {
            LocationManager.Instance.Deliver(location);
            Pump();
        }

        /// <summary>The camera: hands one frame to the open camera's preview callback, as an NV21 preview frame of the image's luminance, on the UI thread.</summary>
        public static void DeliverCameraFrame(SkiaSharp.SKBitmap frame)
        {
            int width = frame.Width & ~1;
            int height = frame.Height & ~1;
            // Odd sizes lose their last column or row. For example, a 641 by 481 image becomes a
            // 640 by 480 frame of 460800 bytes: 307200 luminance bytes, then 153600 chroma bytes.
            byte[] nv21 = new byte[width * height * 3 / 2];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    SkiaSharp.SKColor c = frame.GetPixel(x, y);
                    nv21[y * width + x] = (byte)((c.Red * 299 + c.Green * 587 + c.Blue * 114) / 1000);
                }
            }
            for (int i = width * height; i < nv21.Length; i++)
            {
                // Every chroma byte is the neutral 128, so the app sees a grey image whatever the
                // source's colors, unlike a real camera frame.
                nv21[i] = 128;
            }
            Post(() => Android.Hardware.Camera.Current?.Deliver(nv21, width, height), 0);
            Pump();
        }

        /// <summary>Delivers a push message to the app's FirebaseMessagingService, on a worker thread as Firebase does, and waits for it.</summary>
        public static void DeliverPushMessage(IDictionary<string, string> data)
        {
            System.Type type = LoadableTypes(AppAssembly).First(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract);
            Pump();
            ServiceRecord record = GetService(type, true);
            var service = (Firebase.Messaging.FirebaseMessagingService)record.Service;
            System.Threading.Tasks.Task delivery = System.Threading.Tasks.Task.Run(() => service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data)));
            // Firebase runs OnMessageReceived on its own thread while the app carries on; here the
            // caller pumps the UI queue every 5 ms until the handler returns, so anything it posts
            // to the UI thread runs meanwhile.
            while (!delivery.IsCompleted)
            {
                Pump();
                Thread.Sleep(5);
            }
            Pump();
            delivery.GetAwaiter().GetResult();
        }

        /// <summary>Firebase hands the app a new registration token, on a worker thread, and this waits for it.</summary>
        public static void DeliverNewToken(string token)
        {
            System.Type type = LoadableTypes(AppAssembly).First(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract);
            Pump();
            var service = (Firebase.Messaging.FirebaseMessagingService)GetService(type, true).Service;
            System.Threading.Tasks.Task delivery = System.Threading.Tasks.Task.Run(() => service.OnNewToken(token));
            while (!delivery.IsCompleted)
            {
                Pump();
                Thread.Sleep(5);
            }
            Pump();
        }

        // ---- dialogs ----

        internal static void ShowDialog(Dialog dialog)
        {
            lock (gate)
            {
                dialogs.Add(dialog);
                Records.Add("dialog: " + dialog);
            }
        }

        internal static void CloseDialog(Dialog dialog)
        {
            lock (gate)
            {
                dialogs.Remove(dialog);
            }
        }

        private static Dialog TopDialog
        {
            get
            {
                lock (gate)
                {
                    return dialogs.LastOrDefault();
                }
            }
        }

        // ---- the touchscreen ----

        /// <summary>The current screen as text: the activity's view tree, then an open dialog and what was recorded since the last call.</summary>
        public static string Screen()
        {
            Pump();
            StringBuilder sb = new StringBuilder();
            Activity activity = CurrentActivity;
            sb.AppendLine("== " + (activity == null ? "(no activity)" : activity.GetType().Name));
            if (activity?.ContentView != null)
            {
                WriteTree(sb, activity.ContentView, 1);
            }
            Dialog dialog = TopDialog;
            if (dialog != null)
            {
                sb.AppendLine("== dialog: " + dialog);
                if (dialog.ContentView != null)
                {
                    WriteTree(sb, dialog.ContentView, 1);
                }
            }
            lock (gate)
            {
                for (; recordsShown < Records.Count; recordsShown++)
                {
                    sb.AppendLine("-- " + Records[recordsShown]);
                }
            }
            return sb.ToString();
        }

        private static void WriteTree(StringBuilder sb, View view, int depth)
        {
            sb.Append(new string(' ', depth * 2)).AppendLine(view.Describe());
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            if (view is ViewGroup group)
            {
                foreach (View child in group.Children)
                {
                    WriteTree(sb, child, depth + 1);
                }
            }
        }

        /// <summary>Finds a view by its id name ("name", or "name[n]" for the n-th one) in the open dialog, else in the current activity.</summary>
        public static View Find(string target)
        {
            int index = Math.Max(0, ItemIndex(target));
            string idName = ItemIndex(target) >= 0 ? target.Substring(0, target.IndexOf('[')) : target;
            Dialog dialog = TopDialog;
            View root = dialog != null && dialog.ContentView != null ? dialog.ContentView : CurrentActivity?.ContentView;
            List<View> found = new List<View>();
            if (Android.Content.Res.ResourceTable.TryGetId("Id", idName, out int id))
            {
                root?.Collect(id, found);
            }
            else if (root != null)
            {
                // A preference row is found by its key.
                List<AndroidX.Preference.PreferenceListView> lists = new List<AndroidX.Preference.PreferenceListView>();
                root.CollectOfType(lists);
                found.AddRange(lists.Select(l => l.Row(idName)).Where(r => r != null));
            }
            if (found.Count == 1 && found[0] is IItemHost)
            {
                return found[0];
            }
            if (found.Count <= index)
            {
                throw new InvalidOperationException("No view '" + target + "' on the screen");
            }
            return found[index];
        }

        /// <summary>Taps a view by its id name; "list[n]" taps item n of a list.</summary>
        public static void Tap(string target)
        {
            Pump();
            View view = Find(target);
            if (view is IItemHost list && ItemIndex(target) >= 0)
            {
                list.TapItem(ItemIndex(target));
            }
            else
            {
                view.PerformClick();
            }
            Pump();
        }

        /// <summary>Long-presses a view by its id name; "list[n]" presses row n of a list.</summary>
        public static void Hold(string target)
        {
            Pump();
            View view = Find(target);
            if (view is IItemHost && ItemIndex(target) >= 0)
            {
                view = ((ViewGroup)view).Children[ItemIndex(target)];
            }
            view.PerformLongClick();
            Pump();
        }

        /// <summary>n for "name[n]", else -1.</summary>
        private static int ItemIndex(string target)
        {
            int bracket = target.IndexOf('[');
            return bracket > 0 && target.EndsWith("]") ? int.Parse(target.Substring(bracket + 1, target.Length - bracket - 2)) : -1;
        }

        /// <summary>Types text into an EditText, one character at a time through its input filters.</summary>
        public static void Type(string idName, string text)
        {
            Pump();
            ((EditText)Find(idName)).TypeText(text);
            Pump();
        }

        /// <summary>The Back key: cancels an open dialog, else goes to the current activity.</summary>
        public static void Back()
        {
            Pump();
            Dialog dialog = TopDialog;
            if (dialog != null)
            {
                if (dialog.Cancelable)
                {
                    dialog.Cancel();
                }
            }
            else
            {
                CurrentActivity?.OnBackPressed();
            }
            Pump();
        }

        /// <summary>Presses a button of the open dialog: "positive", "negative", "neutral" or its text.</summary>
        public static void PressDialogButton(string which)
        {
            Pump();
            Dialog dialog = TopDialog ?? throw new InvalidOperationException("No dialog is open");
            int button;
            switch (which.ToLowerInvariant())
            {
                case "positive":
                    button = (int)DialogButtonType.Positive;
                    break;
                case "negative":
                    button = (int)DialogButtonType.Negative;
                    break;
                case "neutral":
                    button = (int)DialogButtonType.Neutral;
                    break;
                default:
                    button = dialog.Buttons.First(b => string.Equals(b.Value.Key, which, StringComparison.OrdinalIgnoreCase)).Key;
                    break;
            }
            dialog.Press(button);
            Pump();
        }

        /// <summary>Selects an item of the current activity's bottom navigation by id name or title, or a tab by its title.</summary>
        public static void PressMenuItem(string idNameOrTitle)
        {
            Pump();
            View root = CurrentActivity?.ContentView ?? throw new InvalidOperationException("No activity");
            List<Google.Android.Material.BottomNavigation.BottomNavigationView> bars = new List<Google.Android.Material.BottomNavigation.BottomNavigationView>();
            root.CollectOfType(bars);
            foreach (var bar in bars)
            {
                IMenuItem item = bar.MenuItems.Find(idNameOrTitle);
                if (item != null)
                {
                    bar.Select(item);
                    Pump();
                    return;
                }
            }
            List<Google.Android.Material.Tabs.TabLayout> tabBars = new List<Google.Android.Material.Tabs.TabLayout>();
            root.CollectOfType(tabBars);
            foreach (var tabs in tabBars)
            {
                // A tab without a title is named by its position, as the screen shows it.
                int index = tabs.Tabs.FindIndex(t => string.Equals(t.Text ?? tabs.Tabs.IndexOf(t).ToString(), idNameOrTitle, StringComparison.OrdinalIgnoreCase));
                if (index >= 0 && tabs.Pager != null)
                {
                    tabs.Pager.SetCurrentItem(index, true);
                    Pump();
                    return;
                }
            }
            throw new InvalidOperationException("No menu item or tab '" + idNameOrTitle + "'");
        }

        /// <summary>Draws the current activity's screen into a PNG file.</summary>
        public static void ScreenToPng(string path)
        {
            RenderToPng(CurrentActivity.ContentView, path);
        }

        /// <summary>Draws a view into a PNG file at the given size (the view's own size if 0).</summary>
        public static void RenderToPng(View view, string path, int width = 0, int height = 0)
        {
            Pump();
            view.LayoutTree(width > 0 ? width : (view.Width > 0 ? view.Width : 1080), height > 0 ? height : (view.Height > 0 ? view.Height : 600));
            using (SkiaSharp.SKBitmap bitmap = new SkiaSharp.SKBitmap(view.Width, view.Height))
            {
                using (SkiaSharp.SKCanvas sk = new SkiaSharp.SKCanvas(bitmap))
                {
                    sk.Clear(SkiaSharp.SKColors.White);
                    view.Draw(new Android.Graphics.Canvas(sk));
                }
                using (FileStream fs = File.Create(path))
                {
                    bitmap.Encode(fs, SkiaSharp.SKEncodedImageFormat.Png, 100);
                }
            }
        }
    }
}
