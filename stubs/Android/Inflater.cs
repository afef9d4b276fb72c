// Stand-in for Android's resource table and layout inflater (Android.Views.LayoutInflater, aapt's R): layouts,
// menus, strings, bools and drawables are read from the app's own Resources/ folder in its output, and ids and
// names come from the app's generated Resource class, by reflection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;

namespace Android
{
    internal static class ResTable
    {
        internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        private static readonly Dictionary<string, string> Classes = new Dictionary<string, string>
        {
            ["id"] = "Id", ["layout"] = "Layout", ["drawable"] = "Drawable", ["string"] = "String",
            ["bool"] = "Boolean", ["menu"] = "Menu", ["mipmap"] = "Mipmap"
        };
        private static readonly Dictionary<string, Dictionary<string, int>> Tables = new Dictionary<string, Dictionary<string, int>>();
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        private static readonly ConcurrentDictionary<string, XDocument> Documents = new ConcurrentDictionary<string, XDocument>();
        private static string _root;

        internal static XDocument Manifest { get; private set; }
        internal static string PackageName => (string)Manifest?.Root.Attribute("package") ?? "app";

        /// <summary>Reads the app's Resource class, its values/*.xml and its manifest once, at start.</summary>
        internal static void Load(Assembly app, string baseDir)
        {
            _root = Path.Combine(baseDir, "Resources");
            var resource = app.GetTypes().First(t => t.Name == "Resource" && !t.IsNested);
            foreach (var kind in Classes)
            {
                var table = Tables[kind.Key] = new Dictionary<string, int>();
                foreach (var f in resource.GetNestedType(kind.Value)?.GetFields() ?? new FieldInfo[0])
                    if (f.FieldType == typeof(int))
                        table[f.Name] = (int)f.GetValue(null);
            }
            Tables["id"]["home"] = Resource.Id.Home;
            foreach (var file in Directory.GetFiles(Path.Combine(_root, "values"), "*.xml"))
                foreach (var e in XDocument.Load(file).Root.Elements())
                    Values[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e.Value;
            var manifest = new[] { "Properties/AndroidManifest.xml", "AndroidManifest.xml" }.Select(p => Path.Combine(baseDir, p)).FirstOrDefault(System.IO.File.Exists);
            Manifest = manifest == null ? null : XDocument.Load(manifest);
        }

        internal static int Find(string kind, string name) => Tables.TryGetValue(kind, out var t) && name != null && t.TryGetValue(name, out int id) ? id : 0;

        internal static string NameOf(string kind, int id) => Tables[kind].FirstOrDefault(p => p.Value == id).Key;

        /// <summary>"@+id/x", "@id/x", "@layout/x", "@drawable/x" and the like.</summary>
        internal static int IdOf(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            return Find(parts[0], parts[1]);
        }

        internal static string File(string folder, string name)
        {
            string dir = Path.Combine(_root, folder);
            return name == null || !Directory.Exists(dir) ? null : Directory.GetFiles(dir, name + ".*").FirstOrDefault();
        }

        internal static XDocument Xml(string kind, int id)
        {
            string name = NameOf(kind, id) ?? throw new Content.Res.Resources.NotFoundException($"{kind} #0x{id:x}");
            return Documents.GetOrAdd(kind + "/" + name, _ => XDocument.Load(File(kind, name)));
        }

        internal static string Attr(XElement e, string name) => (string)e?.Attributes().FirstOrDefault(a => a.Name.LocalName == name);

        internal static string Value(string type, string name) => Values.TryGetValue(type + "/" + name, out var v) ? v : null;

        /// <summary>A "@string/x" reference, unescaped as aapt does, or the literal text.</summary>
        internal static string Text(string value)
            => value != null && value.StartsWith("@string/")
                ? Value("string", value.Substring(8))?.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n")
                : value;

        /// <summary>
        /// Only #RRGGBB (made opaque) and #AARRGGBB are read as Android reads them. Android also
        /// accepts the short #RGB and #ARGB forms.
        /// </summary>
        internal static Graphics.Color Color(string hex)
        {
            uint argb = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
            return new Graphics.Color((int)(hex.Length == 7 ? argb | 0xFF000000 : argb));
        }
    }
}

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();

        internal LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => context is Activity activity ? activity.LayoutInflater : new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflate(resource, root, attachToRoot, null);

        /// <summary>With a binding context, each local:MvxBind of the layout is bound in it.</summary>
        internal View Inflate(int resource, ViewGroup root, bool attachToRoot, MvxBindingContext bindings)
        {
            var view = Create(ResTable.Xml("layout", resource).Root, bindings);
            // Android's inflater, given a root that it does not attach to, still uses that root to
            // make the view's layout parameters. Here the root is ignored in that case, and the
            // parameters always come from layout_width and layout_height.
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        private View Create(XElement element, MvxBindingContext bindings)
        {
            var attrs = new AttributeSet(element);
            var type = Types.GetOrAdd(element.Name.LocalName, ViewType);
            var ctor = type.GetConstructors()
                .Where(c => c.GetParameters().Length >= 2 && c.GetParameters()[0].ParameterType == typeof(Context) && c.GetParameters()[1].ParameterType == typeof(IAttributeSet))
                .OrderBy(c => c.GetParameters().Length).First();
            var args = ctor.GetParameters().Select((p, i) => i == 0 ? Context : i == 1 ? attrs : p.DefaultValue).ToArray();
            var view = (View)ctor.Invoke(args);
            foreach (var a in element.Attributes())
                Apply(view, a.Name.LocalName, a.Value);
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(attrs.Get("layout_width")), Size(attrs.Get("layout_height")));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child, bindings));
            if (view is ToggleButton toggle)
                toggle.Checked = toggle.Checked;
            string bind = attrs.Get("MvxBind");
            if (bind != null && bindings != null)
                bindings.AddBindings(view, bind);
            return view;
        }

        /// <summary>Plain names are Android's widgets and views; dotted names are C# types of that full name.</summary>
        private static Type ViewType(string name)
        {
            if (name == "android.support.v7.widget.Toolbar")
                return typeof(Android.Support.V7.Widget.Toolbar);
            if (!name.Contains('.'))
                return typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                ?? throw new InflateException("Binary XML file: Error inflating class " + name);
        }

        private static void Apply(View view, string name, string value)
        {
            // Only these attribute names are applied here. Android's views apply every attribute
            // they define, so any other attribute takes effect only if a view's own constructor
            // reads it from the attribute set.
            switch (name)
            {
                case "id": view.Id = ResTable.IdOf(value); break;
                case "text": ((TextView)view).Text = ResTable.Text(value); break;
                case "textOn": ((ToggleButton)view).TextOn = ResTable.Text(value); break;
                case "textOff": ((ToggleButton)view).TextOff = ResTable.Text(value); break;
                case "hint": ((TextView)view).Hint = ResTable.Text(value); break;
                case "src": ((ImageView)view).SetImageResource(ResTable.IdOf(value)); break;
                case "max": ((ProgressBar)view).Max = int.Parse(value); break;
                case "orientation": ((LinearLayout)view).Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal; break;
                case "visibility": view.Visibility = Enum.Parse<ViewStates>(value, true); break;
                case "background":
                    if (value.StartsWith("#"))
                        view.SetBackgroundColor(ResTable.Color(value));
                    else
                        view.Background = view.Context.Resources.GetDrawable(ResTable.IdOf(value));
                    break;
            }
        }

        private int Size(string value)
        {
            switch (value)
            {
                case null:
                case "wrap_content": return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent": return ViewGroup.LayoutParams.MatchParent;
            }
            // A value in sp is used as a plain pixel count, like px. Android scales sp by the
            // display density and the user's font size.
            float number = float.Parse(value.TrimEnd('d', 'p', 'x', 's'), CultureInfo.InvariantCulture);
            return value.EndsWith("dp") ? (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, number, Context.Resources.DisplayMetrics) : (int)number;
        }

        private sealed class AttributeSet : IAttributeSet
        {
            private readonly XElement _element;

            public AttributeSet(XElement element) { _element = element; }

            public string Get(string name) => ResTable.Attr(_element, name);

            public string GetAttributeValue(string namespaceUri, string name) => Get(name);
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
    }
}
