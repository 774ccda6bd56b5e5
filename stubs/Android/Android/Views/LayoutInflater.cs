// Stand-in for the Android host: LayoutInflater, building views from the app's own layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string file = ResourceTable.FindFile("Layout", resource);
            if (file == null)
            {
                throw new Resources.NotFoundException("Resource ID #0x" + resource.ToString("x") + " (layout " + ResourceTable.GetName("Layout", resource) + ")");
            }
            XElement element = XDocument.Load(file).Root;
            // A merge root adds its children to root whatever attachToRoot is. Android throws an
            // InflateException unless root is given and attachToRoot is true.
            if (element.Name.LocalName == "merge")
            {
                foreach (XElement child in element.Elements())
                {
                    AddChild(root, child);
                }
                return root;
            }
            View view = Create(element);
            // When the view is not attached, root is not used here. Android still uses it to give
            // the view layout parameters.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private void AddChild(ViewGroup parent, XElement element)
        {
            string name = element.Name.LocalName;
            if (name == "include")
            {
                string layout = ((string)element.Attribute("layout")).Substring("@layout/".Length);
                View included = Inflate(ResourceTable.GetId("Layout", layout), parent, false);
                if (included != parent)
                {
                    Apply(included, element);
                    parent.AddView(included);
                }
                return;
            }
            // A requestFocus tag is skipped here; Android gives its parent focus.
            if (name == "requestFocus")
            {
                return;
            }
            parent.AddView(Create(element));
        }

        private View Create(XElement element)
        {
            XmlAttributeSet attrs = new XmlAttributeSet();
            foreach (XAttribute a in element.Attributes())
            {
                attrs.Values[a.Name.LocalName] = a.Value;
            }
            string name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            Type type = FindViewType(name);
            View view = (View)CreateInstance(type, attrs);
            Apply(view, element);
            if (view is ViewGroup group)
            {
                foreach (XElement child in element.Elements())
                {
                    AddChild(group, child);
                }
                if (view is RadioGroup radioGroup)
                {
                    radioGroup.AfterInflate();
                }
            }
            return view;
        }

        private object CreateInstance(Type type, IAttributeSet attrs)
        {
            ConstructorInfo ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            if (ctor != null)
            {
                return ctor.Invoke(new object[] { Context, attrs });
            }
            // Falls back to a (Context) constructor here. Android inflates only through the
            // (Context, AttributeSet) one.
            ctor = type.GetConstructor(new[] { typeof(Context) });
            if (ctor != null)
            {
                return ctor.Invoke(new object[] { Context });
            }
            throw new InvalidOperationException("Binary XML file: no (Context, IAttributeSet) constructor on " + type.FullName);
        }

        private void Apply(View view, XElement element)
        {
            string id = (string)element.Attribute(AndroidNs + "id");
            if (id != null && id.Contains("/"))
            {
                view.Id = ResourceTable.GetId("Id", id.Substring(id.IndexOf('/') + 1));
            }
            string visibility = (string)element.Attribute(AndroidNs + "visibility");
            if (visibility == "gone")
            {
                view.Visibility = ViewStates.Gone;
            }
            else if (visibility == "invisible")
            {
                view.Visibility = ViewStates.Invisible;
            }
            if ((string)element.Attribute(AndroidNs + "enabled") == "false")
            {
                view.Enabled = false;
            }
            // layout_weight gives LinearLayout parameters whatever the parent is, and layout_width
            // and layout_height are never read here. Android builds parameters from those sizes
            // for the parent's type.
            string weight = (string)element.Attribute(AndroidNs + "layout_weight");
            if (weight != null)
            {
                view.LayoutParameters = new LinearLayout.LayoutParams(view.LayoutParameters) { Weight = float.Parse(weight, System.Globalization.CultureInfo.InvariantCulture) };
            }
            if (view is TextView textView)
            {
                string text = (string)element.Attribute(AndroidNs + "text");
                if (text != null)
                {
                    textView.Text = ResourceTable.Resolve(text);
                }
            }
            if (view is CompoundButton compound && (string)element.Attribute(AndroidNs + "checked") == "true")
            {
                compound.Checked = true;
            }
        }

        private static Type FindViewType(string name)
        {
            Assembly stand = typeof(View).Assembly;
            if (!name.Contains("."))
            {
                Type shortType = stand.GetType("Android.Widget." + name) ?? stand.GetType("Android.Views." + name);
                if (shortType != null)
                {
                    return shortType;
                }
                throw new InvalidOperationException("Binary XML file: Error inflating class " + name);
            }
            string dotted = name.StartsWith("com.google.") ? name.Substring(4) : name;
            List<Assembly> assemblies = new List<Assembly> { stand };
            if (Host.AppAssembly != null)
            {
                assemblies.Add(Host.AppAssembly);
            }
            foreach (Assembly assembly in assemblies)
            {
                Type exact = assembly.GetType(name, false) ?? assembly.GetType(dotted, false, true);
                if (exact != null && typeof(View).IsAssignableFrom(exact))
                {
                    return exact;
                }
            }
            // The app's own views may be named by their Java name: match the class name.
            string simple = name.Substring(name.LastIndexOf('.') + 1);
            Type bySimpleName = (Host.AppAssembly == null ? null : Host.LoadableTypes(Host.AppAssembly).FirstOrDefault(t => typeof(View).IsAssignableFrom(t)
                && string.Equals(t.Name, simple, StringComparison.OrdinalIgnoreCase)));
            return bySimpleName ?? throw new InvalidOperationException("Binary XML file: Error inflating class " + name);
        }
    }
}
