// Stand-in for the Android host: shared preferences, one store per name, kept as a JSON file under the host's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Android.Content
{
    internal sealed class SharedPreferencesStore : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferencesStore> stores = new Dictionary<string, SharedPreferencesStore>();

        private readonly object gate = new object();
        private readonly string path;
        private readonly Dictionary<string, JToken> values;
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        private SharedPreferencesStore(string name)
        {
            path = Path.Combine(Host.DataDir, "shared_prefs", name + ".json");
            values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(path))
                : new Dictionary<string, JToken>();
        }

        public static string DefaultName
        {
            get { return Host.PackageName + "_preferences"; }
        }

        public static SharedPreferencesStore Get(string name)
        {
            lock (stores)
            {
                string key = Path.Combine(Host.DataDir, name);
                if (!stores.TryGetValue(key, out SharedPreferencesStore store))
                {
                    store = new SharedPreferencesStore(name);
                    stores[key] = store;
                }
                return store;
            }
        }

        private JToken Find(string key)
        {
            lock (gate)
            {
                return key != null && values.TryGetValue(key, out JToken token) ? token : null;
            }
        }

        public bool Contains(string key)
        {
            return Find(key) != null;
        }

        public bool GetBoolean(string key, bool defValue)
        {
            JToken t = Find(key);
            // A stored value of another type gives defValue here, where Android throws
            // ClassCastException; GetFloat also accepts an integer.
            return t != null && t.Type == JTokenType.Boolean ? t.Value<bool>() : defValue;
        }

        public int GetInt(string key, int defValue)
        {
            JToken t = Find(key);
            return t != null && t.Type == JTokenType.Integer ? t.Value<int>() : defValue;
        }

        public long GetLong(string key, long defValue)
        {
            JToken t = Find(key);
            return t != null && t.Type == JTokenType.Integer ? t.Value<long>() : defValue;
        }

        public float GetFloat(string key, float defValue)
        {
            JToken t = Find(key);
            return t != null && (t.Type == JTokenType.Float || t.Type == JTokenType.Integer) ? t.Value<float>() : defValue;
        }

        internal double GetDouble(string key, double defValue)
        {
            JToken t = Find(key);
            return t != null && (t.Type == JTokenType.Float || t.Type == JTokenType.Integer) ? t.Value<double>() : defValue;
        }

        public string GetString(string key, string defValue)
        {
            JToken t = Find(key);
            return t != null && t.Type == JTokenType.String ? t.Value<string>() : defValue;
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (gate)
            {
                // Listeners are held by strong references, whereas Android keeps them weakly, so
                // an unregistered listener stays alive here.
                listeners.Add(listener);
            }
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (gate)
            {
                listeners.Remove(listener);
            }
        }

        private void Apply(Dictionary<string, JToken> changes, bool clear)
        {
            List<string> changed = new List<string>();
            ISharedPreferencesOnSharedPreferenceChangeListener[] targets;
            lock (gate)
            {
                if (clear)
                {
                    values.Clear();
                }
                foreach (var change in changes)
                {
                    if (change.Value == null)
                    {
                        if (values.Remove(change.Key))
                        {
                            changed.Add(change.Key);
                        }
                    }
                    else if (!values.TryGetValue(change.Key, out JToken old) || !JToken.DeepEquals(old, change.Value))
                    {
                        values[change.Key] = change.Value;
                        changed.Add(change.Key);
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
                targets = listeners.ToArray();
            }
            // Keys removed by Clear are not reported; Android from API 30 reports a clear to the
            // listener with a null key.
            foreach (string key in changed)
            {
                foreach (var listener in targets)
                {
                    if (Host.IsUiThread)
                    {
                        listener.OnSharedPreferenceChanged(this, key);
                    }
                    else
                    {
                        Host.Post(() => listener.OnSharedPreferenceChanged(this, key), 0);
                    }
                }
            }
        }

        internal sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferencesStore store;
            private readonly Dictionary<string, JToken> changes = new Dictionary<string, JToken>();
            private bool clear;

            public Editor(SharedPreferencesStore store)
            {
                this.store = store;
            }

            private ISharedPreferencesEditor Put(string key, JToken value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                return Put(key, new JValue(value));
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                return Put(key, new JValue(value));
            }

            public ISharedPreferencesEditor PutLong(string key, long value)
            {
                return Put(key, new JValue(value));
            }

            public ISharedPreferencesEditor PutFloat(string key, float value)
            {
                return Put(key, new JValue(value));
            }

            internal ISharedPreferencesEditor PutDouble(string key, double value)
            {
                return Put(key, new JValue(value));
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                return Put(key, value == null ? null : new JValue(value));
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                changes[key] = null;
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            public bool Commit()
            {
                // The pending changes and the clear flag are kept after the call, so a second
                // Commit or Apply on this editor applies them again; Android empties the editor
                // after each commit.
                store.Apply(changes, clear);
                // This is always true; a failed write throws out of Apply instead of giving false
                // as Android's commit does.
                return true;
            }

            public void Apply()
            {
                // This writes the file at once on the calling thread, whereas Android's apply
                // writes to disk in the background.
                store.Apply(changes, clear);
            }
        }
    }
}
