// Stand-in for the Android host: Android.Content intents and filters.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        SingleTop = 0x20000000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// The packageContext argument is ignored, so Component carries a null package unless
        /// SetPackage is called; Android takes the package of that context.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        /// <summary>
        /// As in the two-argument form, packageContext is ignored here and Component has no package
        /// until SetPackage.
        /// </summary>
        public Intent(string action, Android.Net.Uri uri, Context packageContext, Type type)
        {
            Action = action;
            Data = uri;
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public string Package { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>The class named by an explicit intent; null for an implicit one.</summary>
        public Type ComponentType { get; private set; }

        public ComponentName Component
        {
            get { return ComponentType == null ? null : new ComponentName(Package, ComponentType.FullName); }
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            Intent chooser = new Intent("android.intent.action.CHOOSER");
            chooser.extras["android.intent.extra.INTENT"] = target;
            // The title is stored even when it is null, so HasExtra reports it; Android's
            // createChooser adds the title extra only when it is not null.
            chooser.extras["android.intent.extra.TITLE"] = title;
            return chooser;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>
        /// Setting the data leaves any earlier SetType in place, while Android's setData clears the
        /// type, and its setType likewise clears the data.
        /// </summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, double value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, long value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value)
        {
            extras[name] = value;
            return this;
        }

        public object GetExtra(string name)
        {
            return extras.TryGetValue(name, out object v) ? v : null;
        }

        public string GetStringExtra(string name)
        {
            return GetExtra(name) as string;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return GetExtra(name) is int i ? i : defaultValue;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return GetExtra(name) is bool b ? b : defaultValue;
        }

        public double GetDoubleExtra(string name, double defaultValue)
        {
            return GetExtra(name) is double d ? d : defaultValue;
        }

        public bool HasExtra(string name)
        {
            return extras.ContainsKey(name);
        }

        /// <summary>
        /// The text has the form Intent(target data extras), not the form of Android's
        /// Intent.toString.
        /// </summary>
        public override string ToString()
        {
            string target = ComponentType != null ? ComponentType.Name : Action;
            string data = Data != null ? " data=" + Data : string.Empty;
            string extra = extras.Count > 0 ? " extras=" + string.Join(",", extras.Keys) : string.Empty;
            return "Intent(" + target + data + extra + ")";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public void AddAction(string action)
        {
            actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return actions.Contains(action);
        }
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);

        bool GetBoolean(string key, bool defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        float GetFloat(string key, float defValue);

        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();

        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);

        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutFloat(string key, float value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();

        void Apply();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    public interface IDialogInterface
    {
        void Dismiss();

        void Cancel();
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}
