// Stand-in for the Android host: Android.Content.Res, the app's resources read from its Resources folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>Resource ids by reflection on ECGSmartTrainer.Resource, and values from Resources/values/*.xml.</summary>
    internal static class ResourceTable
    {
        private static readonly object gate = new object();
        private static Dictionary<string, Dictionary<int, string>> names;
        private static Dictionary<string, string> values;

        private static void Load()
        {
            lock (gate)
            {
                if (names != null)
                {
                    return;
                }
                var loadedNames = new Dictionary<string, Dictionary<int, string>>();
                Type resource = Host.AppAssembly?.GetType("ECGSmartTrainer.Resource", false);
                if (resource == null)
                {
                    throw new InvalidOperationException("No ECGSmartTrainer.Resource class: set Host.AppAssembly or call Host.Launch first");
                }
                {
                    foreach (Type kind in resource.GetNestedTypes())
                    {
                        var map = new Dictionary<int, string>();
                        foreach (FieldInfo field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (field.FieldType == typeof(int))
                            {
                                map[(int)field.GetValue(null)] = field.Name;
                            }
                        }
                        loadedNames[kind.Name] = map;
                    }
                }
                var loadedValues = new Dictionary<string, string>();
                string dir = System.IO.Path.Combine(Host.ResourcesDir, "values");
                if (Directory.Exists(dir))
                {
                    foreach (string file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f))
                    {
                        foreach (XElement e in XDocument.Load(file).Root.Elements())
                        {
                            string name = (string)e.Attribute("name");
                            if (name == null)
                            {
                                continue;
                            }
                            string kind = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                            if (kind == "string-array" || kind == "integer-array" || kind == "array")
                            {
                                loadedValues["array/" + name] = string.Join("\n", e.Elements("item").Select(i => i.Value));
                            }
                            else
                            {
                                loadedValues[kind + "/" + name] = Unescape(e.Value);
                            }
                        }
                    }
                }
                values = loadedValues;
                names = loadedNames;
            }
        }

        private static string Unescape(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
            {
                text = text.Substring(1, text.Length - 2);
            }
            return text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\t", "\t");
        }

        public static string GetName(string kind, int id)
        {
            Load();
            return names.TryGetValue(kind, out var map) && map.TryGetValue(id, out string name) ? name : null;
        }

        // Resource classes that hold values, with the element name used in values/*.xml.
        private static readonly string[][] valueKinds =
        {
            new[] { "String", "string" },
            new[] { "Color", "color" },
            new[] { "Dimension", "dimen" },
            new[] { "Integer", "integer" },
            new[] { "Boolean", "bool" },
            new[] { "Array", "array" }
        };

        /// <summary>The values/*.xml kind (string, color, ...) and name of a value id.</summary>
        public static bool TryFind(int id, out string kind, out string name)
        {
            Load();
            foreach (string[] k in valueKinds)
            {
                if (names.TryGetValue(k[0], out var map) && map.TryGetValue(id, out name))
                {
                    kind = k[1];
                    return true;
                }
            }
            kind = null;
            name = null;
            return false;
        }

        public static bool TryGetId(string kind, string name, out int id)
        {
            Load();
            if (names.TryGetValue(kind, out var map))
            {
                foreach (var pair in map)
                {
                    if (pair.Value == name)
                    {
                        id = pair.Key;
                        return true;
                    }
                }
            }
            id = 0;
            return false;
        }

        public static int GetId(string kind, string name)
        {
            if (TryGetId(kind, name, out int id))
            {
                return id;
            }
            throw new Resources.NotFoundException("No resource id " + kind + "." + name);
        }

        /// <summary>The value of "@string/x", "@color/x", ...; other text is returned as it is.</summary>
        public static string Resolve(string text)
        {
            for (int depth = 0; depth < 10 && text != null && text.StartsWith("@") && text.Contains("/"); depth++)
            {
                string key = text.Substring(1).Replace("+", string.Empty);
                // Framework references such as @android:string/ok come back unresolved, where
                // Android would give the framework's value.
                if (key.StartsWith("android:"))
                {
                    return text;
                }
                text = GetValue(key.Substring(0, key.IndexOf('/')), key.Substring(key.IndexOf('/') + 1));
            }
            return text;
        }

        public static string GetValue(string kind, string name)
        {
            Load();
            if (values.TryGetValue(kind + "/" + name, out string value))
            {
                return Resolve(value);
            }
            throw new Resources.NotFoundException("No value for @" + kind + "/" + name);
        }

        public static string GetValue(int id)
        {
            if (!TryFind(id, out string kind, out string name))
            {
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return GetValue(kind, name);
        }

        /// <summary>The file of a resource: layout, xml, drawable, ... (any qualifier folder).</summary>
        public static string FindFile(string kind, int id)
        {
            string name = GetName(kind, id) ?? throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            return FindFile(kind.ToLowerInvariant(), name);
        }

        public static string FindFile(string kind, string name)
        {
            string root = Host.ResourcesDir;
            if (Directory.Exists(root))
            {
                foreach (string dir in Directory.GetDirectories(root, kind + "*").OrderBy(d => d.Length))
                {
                    foreach (string file in Directory.GetFiles(dir, name + ".*"))
                    {
                        if (System.IO.Path.GetFileNameWithoutExtension(file) == name)
                        {
                            return file;
                        }
                    }
                }
            }
            return null;
        }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        private readonly DisplayMetrics metrics = new DisplayMetrics();

        public class NotFoundException : Android.Util.AndroidException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        public class Theme : Java.Lang.Object
        {
        }

        public DisplayMetrics DisplayMetrics
        {
            get { return metrics; }
        }

        public Configuration Configuration
        {
            get { return new Configuration(); }
        }

        public string GetString(int id)
        {
            return ResourceTable.GetValue(id);
        }

        public string GetString(int id, params Java.Lang.Object[] formatArgs)
        {
            return Format(ResourceTable.GetValue(id), formatArgs);
        }

        internal static string Format(string format, object[] args)
        {
            // Android format strings (%s, %1$d, %.1f) become .NET ones.
            int next = 0;
            string netFormat = System.Text.RegularExpressions.Regex.Replace(format.Replace("{", "{{").Replace("}", "}}"),
                @"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([sdfx%])", m =>
                {
                    if (m.Groups[5].Value == "%")
                    {
                        return "%";
                    }
                    int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                    // Flags and widths are dropped, and %x becomes a plain {n}, so an integer
                    // prints in decimal rather than in hexadecimal as Java's %x does.
                    string spec = m.Groups[5].Value == "f" ? ":F" + (m.Groups[4].Success ? m.Groups[4].Value : "6") : string.Empty;
                    return "{" + index + spec + "}";
                });
            return string.Format(CultureInfo.CurrentCulture, netFormat, args);
        }

        public string GetText(int id)
        {
            // XElement.Value flattens markup such as <b> to its plain text, while Android's
            // getText keeps it as styled text.
            return ResourceTable.GetValue(id);
        }

        public string GetResourceTypeName(int id)
        {
            // Only ids of value classes (string, color, dimen, integer, bool, array) get a name;
            // layout or drawable ids give null, and unknown ids give null where Android throws
            // NotFoundException.
            return ResourceTable.TryFind(id, out string kind, out string name) ? kind : null;
        }

        public Color GetColor(int id)
        {
            return GetColor(id, null);
        }

        public Color GetColor(int id, Theme theme)
        {
            return Color.ParseColor(ResourceTable.GetValue(id));
        }

        public float GetDimension(int id)
        {
            string text = ResourceTable.GetValue(id).Trim();
            string number = new string(text.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            float value = float.Parse(number, CultureInfo.InvariantCulture);
            // Every unit other than px is scaled by Density, so sp, pt, in and mm come out as if
            // they were dp; Android scales each unit by its own factor.
            return text.EndsWith("px") ? value : value * metrics.Density;
        }

        public Drawable GetDrawable(int id, Theme theme)
        {
            if (ResourceTable.GetName("Drawable", id) == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return Drawable.FromFile(ResourceTable.FindFile("Drawable", id));
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale
        {
            get { return new Java.Util.Locale(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName); }
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public AssetFileDescriptor OpenFd(string fileName)
        {
            string dir = System.IO.Path.GetDirectoryName(Host.ResourcesDir);
            string path = System.IO.Path.Combine(dir, "Assets", fileName);
            if (!File.Exists(path))
            {
                throw new Java.IO.IOException(fileName);
            }
            return new AssetFileDescriptor(path);
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }
}
