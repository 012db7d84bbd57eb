// Stand-in for Android.Views.LayoutInflater (Mono.Android): builds view objects from the app's res/layout XML files
// (see ResourceTable): the element name picks the view class (short names from Android.Widget/Views/Webkit, dotted Java
// names matched case-insensitively against the .NET types, e.g. androidx.recyclerview.widget.RecyclerView or
// mironor.common.droid.widget.FlowLayout), and android:id, text, hint, visibility, enabled, clickable, background,
// src, orientation and progress are applied; <include> and <merge> are followed.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        public const string AndroidNamespace = "http://schemas.android.com/apk/res/android";
        public const string AppNamespace = "http://schemas.android.com/apk/res-auto";

        private static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();

        protected LayoutInflater(Context context) => Context = context;

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context ?? throw new ArgumentNullException(nameof(context)));

        /// <summary>
        /// Android's cloneInContext is abstract, and each inflater subclass supplies it. This stub
        /// returns a plain inflater for the new context.
        /// </summary>
        public virtual LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = ResourceTable.GetXml(resource)?.Root
                          ?? throw new InflateException($"Binary XML file: resource 0x{resource:x8} is not a layout");

            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(element, root);
                return root;
            }

            var attrs = new XmlAttributeSet(element);
            var view = CreateView(element, attrs);
            // With no root, Android generates no layout params and leaves the view's params unset.
            // This stub uses a MarginLayoutParams read from the element's attributes instead, and
            // the view keeps it when it is not attached.
            var layoutParams = root?.GenerateLayoutParams(attrs) ?? new ViewGroup.MarginLayoutParams(attrs);
            if (view is ViewGroup group) InflateChildren(element, group);

            if (root != null && attachToRoot)
            {
                root.AddView(view, layoutParams);
                return root;
            }

            view.LayoutParameters = layoutParams;
            return view;
        }

        private void InflateChildren(XElement parent, ViewGroup group)
        {
            foreach (var element in parent.Elements())
            {
                switch (element.Name.LocalName)
                {
                    // Android acts on both of these: requestFocus gives the parent view focus, and
                    // tag sets a keyed tag on it. This stub skips both.
                    case "requestFocus":
                    case "tag":
                        continue;
                    case "include":
                        var layout = ResourceTable.ResolveReference((string)element.Attribute("layout"), "layout");
                        var before = group.ChildCount;
                        Inflate(layout, group, true);
                        // Android also applies the include's layout_* attributes and
                        // android:visibility to the included root. Only android:id is copied here,
                        // onto the last child added.
                        var includeId = new XmlAttributeSet(element).Get("id");
                        if (includeId != null && group.ChildCount > before) group.GetChildAt(group.ChildCount - 1).Id = ResourceTable.ResolveId(includeId);
                        continue;
                }

                var attrs = new XmlAttributeSet(element);
                var view = CreateView(element, attrs);
                var layoutParams = group.GenerateLayoutParams(attrs);
                if (view is ViewGroup childGroup) InflateChildren(element, childGroup);
                group.AddView(view, layoutParams);
            }
        }

        private View CreateView(XElement element, XmlAttributeSet attrs)
        {
            var name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            var type = ResolveType(name, typeof(View)) ?? throw new InflateException($"Binary XML file: Error inflating class {name}");
            var view = (View)CreateInstance(type, Context, attrs);
            Apply(view, attrs);
            return view;
        }

        /// <summary>Creates an object through its (Context, IAttributeSet) or (Context) constructor.</summary>
        internal static object CreateInstance(Type type, Context context, IAttributeSet attrs)
        {
            try
            {
                var withAttrs = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
                if (withAttrs != null) return withAttrs.Invoke(new object[] { context, attrs });
                var plain = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null);
                if (plain != null) return plain.Invoke(new object[] { context });
                return Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new InflateException($"Binary XML file: Error inflating class {type.FullName}: {e.InnerException.Message}", e.InnerException);
            }
        }

        private static void Apply(View view, XmlAttributeSet attrs)
        {
            string value;
            if ((value = attrs.Get("id")) != null) view.Id = ResourceTable.ResolveId(value);
            if ((value = attrs.Get("visibility")) != null)
                view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if ((value = attrs.Get("enabled")) != null) view.Enabled = value != "false";
            if ((value = attrs.Get("clickable")) != null) view.Clickable = value == "true";
            if ((value = attrs.Get("background")) != null)
            {
                if (value.StartsWith("#")) view.SetBackgroundColor(new Android.Graphics.Color(ResourceTable.ParseColor(value)));
                else if (value.StartsWith("@") && value != "@null") view.SetBackgroundResource(ResourceTable.ResolveReference(value, "drawable"));
            }

            switch (view)
            {
                case TextView text:
                    if ((value = attrs.Get("text")) != null) text.Text = ResourceTable.ResolveText(value);
                    if ((value = attrs.Get("hint")) != null) text.Hint = ResourceTable.ResolveText(value);
                    break;
                case ImageView image:
                    if ((value = attrs.Get("src")) != null && value.StartsWith("@")) image.SetImageResource(ResourceTable.ResolveReference(value, "drawable"));
                    break;
                case ProgressBar progress:
                    if ((value = attrs.Get("indeterminate")) != null) progress.Indeterminate = value == "true";
                    if ((value = attrs.Get("max")) != null) progress.Max = int.Parse(value);
                    if ((value = attrs.Get("progress")) != null) progress.Progress = int.Parse(value);
                    break;
            }

            if (view is LinearLayout linear && (value = attrs.Get("orientation")) != null)
                linear.Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        /// <summary>The .NET type deriving <paramref name="baseType"/> that an XML element name stands for.</summary>
        internal static Type ResolveType(string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return Types.GetOrAdd(baseType.FullName + "|" + name, _ =>
            {
                var candidates = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(LoadableTypes)
                    .Where(t => !t.IsAbstract && baseType.IsAssignableFrom(t))
                    .ToList();

                if (!name.Contains('.'))
                {
                    foreach (var ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit.", baseType.Namespace + "." })
                    {
                        var match = candidates.FirstOrDefault(t => t.FullName == ns + name);
                        if (match != null) return match;
                    }

                    return null;
                }

                var key = name.StartsWith("com.google.android.material.") ? name.Substring(4) : name;
                return candidates.FirstOrDefault(t => string.Equals(t.FullName, key, StringComparison.OrdinalIgnoreCase))
                       ?? candidates.FirstOrDefault(t => Java.Lang.Class.FromType(t).Name == name);
            });
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }

        public InflateException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The attributes of one XML element, as the view constructors receive them.</summary>
    internal sealed class XmlAttributeSet : IAttributeSet
    {
        private readonly XAttribute[] _attributes;

        public XmlAttributeSet(XElement element) => _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();

        public int AttributeCount => _attributes.Length;

        public string GetAttributeName(int index) => _attributes[index].Name.LocalName;

        public string GetAttributeValue(int index) => _attributes[index].Value;

        public string GetAttributeValue(string namespaceUri, string name) =>
            _attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;

        /// <summary>An android: attribute.</summary>
        public string Get(string name) => GetAttributeValue(LayoutInflater.AndroidNamespace, name);

        /// <summary>An app: (res-auto) attribute.</summary>
        public string GetApp(string name) => GetAttributeValue(LayoutInflater.AppNamespace, name);
    }
}
