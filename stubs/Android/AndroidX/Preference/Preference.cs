// Stand-in for the Android host: AndroidX preferences read from the app's Resources/xml, kept in the default shared preferences.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AndroidX.Preference
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return SharedPreferencesStore.Get(SharedPreferencesStore.DefaultName);
        }
    }

    public class Preference : Java.Lang.Object
    {
        public Preference(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public string Key { get; set; }

        public string Title { get; set; }

        public string Summary { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        internal string DefaultValue { get; set; }

        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
            {
                Handled = handled;
                Preference = preference;
                NewValue = newValue;
            }

            public bool Handled { get; set; }

            public Preference Preference { get; }

            public Java.Lang.Object NewValue { get; }
        }

        internal ISharedPreferences Store
        {
            get { return PreferenceManager.GetDefaultSharedPreferences(Context); }
        }

        internal bool CallChangeListener(Java.Lang.Object newValue)
        {
            if (PreferenceChange == null)
            {
                return true;
            }
            PreferenceChangeEventArgs e = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange(this, e);
            return e.Handled;
        }

        /// <summary>What a tap on the row does before the fragment's OnPreferenceTreeClick.</summary>
        internal virtual void OnClick()
        {
        }

        internal virtual string Describe()
        {
            return Title + (string.IsNullOrEmpty(Summary) ? string.Empty : " — " + Summary);
        }
    }

    public class CheckBoxPreference : Preference
    {
        public CheckBoxPreference(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get { return Store.GetBoolean(Key, DefaultValue == "true"); }
            set { Store.Edit().PutBoolean(Key, value).Commit(); }
        }

        internal override void OnClick()
        {
            bool newValue = !Checked;
            if (CallChangeListener(new Java.Lang.Boolean(newValue)))
            {
                Checked = newValue;
            }
        }

        internal override string Describe()
        {
            return base.Describe() + (Checked ? " [checked]" : " [unchecked]");
        }
    }

    public class EditTextPreference : Preference
    {
        public EditTextPreference(Context context) : base(context)
        {
        }

        public string Text
        {
            get { return Store.GetString(Key, DefaultValue); }
            set { Store.Edit().PutString(Key, value).Commit(); }
        }

        /// <summary>
        /// The value comes in directly, with no dialog such as Android's EditTextPreference opens
        /// on a tap.
        /// </summary>
        internal void Enter(string text)
        {
            if (CallChangeListener(new Java.Lang.String(text)))
            {
                Text = text;
            }
        }

        internal override string Describe()
        {
            return base.Describe() + " [" + Text + "]";
        }
    }

    public class PreferenceGroup : Preference
    {
        private readonly List<Preference> preferences = new List<Preference>();

        public PreferenceGroup(Context context) : base(context)
        {
        }

        internal IReadOnlyList<Preference> Preferences
        {
            get { return preferences.ToArray(); }
        }

        /// <summary>
        /// Adding the same preference again puts it in the list twice, whereas Android returns true
        /// without adding it again.
        /// </summary>
        public bool AddPreference(Preference preference)
        {
            preferences.Add(preference);
            return true;
        }

        public bool RemovePreference(Preference preference)
        {
            return preferences.Remove(preference);
        }

        internal Preference Find(string key)
        {
            foreach (Preference p in preferences)
            {
                if (p.Key == key)
                {
                    return p;
                }
                if (p is PreferenceGroup group && group.Find(key) is Preference found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public sealed class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context) : base(context)
        {
        }
    }

    public sealed class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context) : base(context)
        {
        }

        public ISharedPreferences SharedPreferences
        {
            get { return Store; }
        }
    }

    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public PreferenceScreen PreferenceScreen { get; private set; }

        public AndroidX.RecyclerView.Widget.RecyclerView ListView { get; private set; }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            OnCreatePreferences(savedInstanceState, null);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The inflater and container are ignored and no layout is inflated; the list view
            // itself is returned.
            ListView = new PreferenceListView(Context, this);
            return ListView;
        }

        public virtual bool OnPreferenceTreeClick(Preference preference)
        {
            return false;
        }

        public Preference FindPreference(string key)
        {
            return PreferenceScreen?.Find(key);
        }

        public void AddPreferencesFromResource(int preferencesResId)
        {
            string file = ResourceTable.FindFile("Xml", preferencesResId) ?? throw new Resources.NotFoundException("Resource ID #0x" + preferencesResId.ToString("x"));
            XElement root = XDocument.Load(file).Root;
            if (PreferenceScreen == null)
            {
                PreferenceScreen = new PreferenceScreen(Context);
            }
            foreach (XElement child in root.Elements())
            {
                PreferenceScreen.AddPreference(Create(child));
            }
        }

        private Preference Create(XElement element)
        {
            // Only tags naming a class in this namespace are found, while Android also inflates
            // custom preferences given by full class name.
            Type type = typeof(Preference).Assembly.GetType("AndroidX.Preference." + element.Name.LocalName)
                ?? throw new InvalidOperationException("Error inflating preference " + element.Name.LocalName);
            Preference p = (Preference)Activator.CreateInstance(type, Context);
            p.Key = ResourceTable.Resolve((string)element.Attribute(AndroidNs + "key"));
            p.Title = ResourceTable.Resolve((string)element.Attribute(AndroidNs + "title"));
            p.Summary = ResourceTable.Resolve((string)element.Attribute(AndroidNs + "summary"));
            p.DefaultValue = ResourceTable.Resolve((string)element.Attribute(AndroidNs + "defaultValue"));
            // Only the literal false disables a preference; a resource reference here is not
            // resolved, while Android resolves it.
            p.Enabled = (string)element.Attribute(AndroidNs + "enabled") != "false";
            if (p is PreferenceGroup group)
            {
                foreach (XElement child in element.Elements())
                {
                    group.AddPreference(Create(child));
                }
            }
            return p;
        }

        internal void Click(Preference preference)
        {
            if (!preference.Enabled)
            {
                return;
            }
            preference.OnClick();
            OnPreferenceTreeClick(preference);
        }
    }

    /// <summary>The preference list on screen: one row per visible preference, tapped or typed into by key.</summary>
    internal sealed class PreferenceListView : AndroidX.RecyclerView.Widget.RecyclerView
    {
        public PreferenceListView(Context context, PreferenceFragmentCompat fragment) : base(context)
        {
            Fragment = fragment;
        }

        public PreferenceFragmentCompat Fragment { get; }

        internal override IReadOnlyList<View> Children
        {
            get
            {
                List<View> rows = new List<View>();
                Add(rows, Fragment.PreferenceScreen);
                return rows;
            }
        }

        private void Add(List<View> rows, PreferenceGroup group)
        {
            if (group == null)
            {
                return;
            }
            foreach (Preference p in group.Preferences.Where(p => p.Visible))
            {
                rows.Add(new PreferenceRow(Context, Fragment, p));
                if (p is PreferenceGroup child)
                {
                    Add(rows, child);
                }
            }
        }

        internal PreferenceRow Row(string key)
        {
            return Children.OfType<PreferenceRow>().FirstOrDefault(r => r.Preference.Key == key);
        }
    }

    internal sealed class PreferenceRow : EditText
    {
        private readonly PreferenceFragmentCompat fragment;

        public PreferenceRow(Context context, PreferenceFragmentCompat fragment, Preference preference) : base(context)
        {
            this.fragment = fragment;
            Preference = preference;
            Enabled = preference.Enabled;
        }

        public Preference Preference { get; }

        public override bool PerformClick()
        {
            fragment.Click(Preference);
            return true;
        }

        /// <summary>
        /// The whole string goes to the preference at once, with no input filters and no dialog,
        /// and any other row throws.
        /// </summary>
        internal override void TypeText(string typed)
        {
            if (Preference is EditTextPreference edit && Preference.Enabled)
            {
                edit.Enter(typed);
                return;
            }
            throw new InvalidOperationException("Preference " + Preference.Key + " takes no text");
        }

        internal override string DescribeText()
        {
            return Preference.Describe();
        }

        internal override string DescribeName()
        {
            return Preference.GetType().Name + " key=" + Preference.Key;
        }
    }
}
