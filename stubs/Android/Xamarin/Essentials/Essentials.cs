// Stand-in for the Android host: Xamarin.Essentials over the stand-in's context and preferences.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using global::Android.App;
using global::Android.Content;
using global::Android.Content.PM;
using global::Android.OS;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static SharedPreferencesStore Store
        {
            get { return SharedPreferencesStore.Get(SharedPreferencesStore.DefaultName); }
        }

        public static string Get(string key, string defaultValue)
        {
            return Store.GetString(key, defaultValue);
        }

        public static bool Get(string key, bool defaultValue)
        {
            return Store.GetBoolean(key, defaultValue);
        }

        public static int Get(string key, int defaultValue)
        {
            return Store.GetInt(key, defaultValue);
        }

        public static long Get(string key, long defaultValue)
        {
            return Store.GetLong(key, defaultValue);
        }

        public static float Get(string key, float defaultValue)
        {
            return Store.GetFloat(key, defaultValue);
        }

        public static double Get(string key, double defaultValue)
        {
            return Store.GetDouble(key, defaultValue);
        }

        public static DateTime Get(string key, DateTime defaultValue)
        {
            return DateTime.FromBinary(Store.GetLong(key, defaultValue.ToBinary()));
        }

        public static void Set(string key, string value)
        {
            if (value == null)
            {
                Store.Edit().Remove(key).Apply();
            }
            else
            {
                Store.Edit().PutString(key, value).Apply();
            }
        }

        public static void Set(string key, bool value)
        {
            Store.Edit().PutBoolean(key, value).Apply();
        }

        public static void Set(string key, int value)
        {
            Store.Edit().PutInt(key, value).Apply();
        }

        public static void Set(string key, long value)
        {
            Store.Edit().PutLong(key, value).Apply();
        }

        public static void Set(string key, float value)
        {
            Store.Edit().PutFloat(key, value).Apply();
        }

        public static void Set(string key, double value)
        {
            ((SharedPreferencesStore.Editor)Store.Edit()).PutDouble(key, value).Apply();
        }

        public static void Set(string key, DateTime value)
        {
            Store.Edit().PutLong(key, value.ToBinary()).Apply();
        }
    }

    public static class Platform
    {
        public static Activity CurrentActivity
        {
            get { return Host.CurrentActivity; }
        }

        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public enum BatteryState
    {
        Unknown,
        Charging,
        Discharging,
        Full,
        NotCharging,
        NotPresent
    }

    public static class Battery
    {
        /// <summary>
        /// Fixed at full charge and discharging on any device, where Xamarin.Essentials reads the
        /// real battery.
        /// </summary>
        public static double ChargeLevel
        {
            get { return 1.0; }
        }

        public static BatteryState State
        {
            get { return BatteryState.Discharging; }
        }
    }

    public static class TextToSpeech
    {
        /// <summary>
        /// Nothing is spoken, unlike Xamarin.Essentials: the text only goes to Host.Record, and the
        /// task is already complete.
        /// </summary>
        public static Task SpeakAsync(string text, CancellationToken cancelToken = default)
        {
            Host.Record("speech: " + text);
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        /// <summary>
        /// Empty, so the device never vibrates, unlike Xamarin.Essentials.
        /// </summary>
        public static void Vibrate(double duration)
        {
        }
    }

    public static class AppInfo
    {
        public static string PackageName
        {
            get { return Host.PackageName; }
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        /// <summary>
        /// No browser opens, unlike Xamarin.Essentials: the address only goes to Host.Record, and
        /// the task is already complete.
        /// </summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Host.Record("browser: " + uri);
            return Task.CompletedTask;
        }
    }
}
