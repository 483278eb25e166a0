// Stand-in for the Windows Phone 7.1 SDK, not the platform: the XAML loader behind
// Application.LoadComponent, data templates and {Binding}. Layout and style attributes that no
// element here holds are passed over, as a headless phone has nothing to lay out or draw.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>XAML kept unbuilt; LoadContent builds a fresh copy for each list item.</summary>
    public class DataTemplate : DependencyObject
    {
        internal XElement Xaml;
        internal object Component;

        public DependencyObject LoadContent()
        {
            var root = Xaml.Elements().First();
            var scope = new Dictionary<string, object>();
            var built = (DependencyObject)Data.XamlLoader.Create(root, new Data.XamlLoader.Context { Component = Component, Scope = scope });
            var fe = built as FrameworkElement;
            if (fe != null && fe.NameScope == null) fe.NameScope = scope;
            return built;
        }
    }
}

namespace System.Windows.Data
{
    /// <summary>{Binding} or {Binding Path}: copies the DataContext or one of its properties to a target property.</summary>
    class Binding
    {
        readonly FrameworkElement target;
        readonly PropertyInfo property;
        readonly string path;
        INotifyPropertyChanged source;

        internal Binding(FrameworkElement target, PropertyInfo property, string path)
        {
            this.target = target;
            this.property = property;
            this.path = string.IsNullOrEmpty(path) ? null : path;
        }

        internal void Refresh()
        {
            object dc = target.DataContext;
            if (!ReferenceEquals(source, dc))
            {
                if (source != null) source.PropertyChanged -= SourceChanged;
                source = dc as INotifyPropertyChanged;
                if (source != null) source.PropertyChanged += SourceChanged;
            }
            object v = dc;
            if (path != null && dc != null)
            {
                var p = dc.GetType().GetProperty(path);
                v = p == null ? null : p.GetValue(dc);
            }
            property.SetValue(target, XamlLoader.Convert(v, property.PropertyType));
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (path == null || e.PropertyName == path) Refresh();
        }
    }

    static class XamlLoader
    {
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media", "System.Windows.Media.Imaging" };
        static readonly ConcurrentDictionary<XName, Type> types = new ConcurrentDictionary<XName, Type>();

        /// <summary>The phone theme's resources that the XAML names.</summary>
        static readonly Dictionary<string, object> Theme = new Dictionary<string, object>
        {
            { "PhoneFontFamilyNormal", "Segoe WP" },
            { "PhoneFontSizeNormal", 20.0 },
            { "PhoneForegroundBrush", new SolidColorBrush(Colors.White) },
            { "PhoneTextNormalStyle", "PhoneTextNormalStyle" },
            { "PhoneTextTitle1Style", "PhoneTextTitle1Style" },
            { "PhoneTextLargeStyle", "PhoneTextLargeStyle" },
            { "PhoneTextSubtleStyle", "PhoneTextSubtleStyle" },
        };

        internal class Context
        {
            public object Component;
            public Dictionary<string, object> Scope;
            public List<object> Ancestors = new List<object>();
        }

        /// <summary>Builds the XAML at "/Assembly;component/path" onto the component.</summary>
        internal static void Load(object component, Uri uri)
        {
            var parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            XDocument doc;
            using (var s = assembly.GetManifestResourceStream(parts[1]))
            {
                if (s == null) throw new ArgumentException("No XAML resource " + uri);
                doc = XDocument.Load(s);
            }
            var scope = new Dictionary<string, object>();
            var fe = component as FrameworkElement;
            if (fe != null) fe.NameScope = scope;
            Apply(component, doc.Root, new Context { Component = component, Scope = scope });
        }

        internal static object Create(XElement e, Context ctx)
        {
            var type = ResolveType(e.Name);
            if (type == null) throw new InvalidOperationException("Unknown XAML element " + e.Name);
            if (type == typeof(DataTemplate)) return new DataTemplate { Xaml = e, Component = ctx.Component };
            var obj = Activator.CreateInstance(type);
            Apply(obj, e, ctx);
            return obj;
        }

        static void Apply(object obj, XElement e, Context ctx)
        {
            var type = obj.GetType();
            ctx.Ancestors.Add(obj);
            foreach (var a in e.Attributes())
            {
                if (a.IsNamespaceDeclaration || (a.Name.Namespace == X && a.Name.LocalName != "Name")) continue;
                string name = a.Name.LocalName;
                if (name == "Name")
                {
                    type.GetProperty("Name")?.SetValue(obj, a.Value);
                    ctx.Scope[a.Value] = obj;
                    continue;
                }
                if (name.Contains('.'))
                {
                    SetAttached(obj, a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() + name.Split('.')[0] : a.Name.Namespace + name.Split('.')[0], name.Split('.')[1], a.Value, ctx);
                    continue;
                }
                var ev = type.GetEvent(name);
                if (ev != null)
                {
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, ctx.Component, a.Value));
                    continue;
                }
                var p = type.GetProperty(name);
                if (p != null && p.CanWrite) SetProperty(obj, p, a.Value, ctx);
            }
            foreach (var child in e.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot < 0)
                {
                    var content = type.GetCustomAttribute<ContentPropertyAttribute>();
                    if (content != null) Store(obj, type.GetProperty(content.Name), child, ctx);
                    continue;
                }
                var p = type.GetProperty(local.Substring(dot + 1));
                if (p != null && (ResolveType(child.Name.Namespace + local.Substring(0, dot)) ?? typeof(object)).IsAssignableFrom(type))
                {
                    foreach (var item in child.Elements()) Store(obj, p, item, ctx);
                    continue;
                }
                var first = child.Elements().FirstOrDefault();
                var dp = Attached(child.Name.Namespace + local.Substring(0, dot), local.Substring(dot + 1));
                if (first != null && dp != null && obj is DependencyObject) ((DependencyObject)obj).SetValue(dp, Create(first, ctx));
            }
            ctx.Ancestors.RemoveAt(ctx.Ancestors.Count - 1);
        }

        /// <summary>Puts a child element into a property: a list, a resource dictionary or a plain value.</summary>
        static void Store(object obj, PropertyInfo p, XElement child, Context ctx)
        {
            var current = p.GetValue(obj);
            var value = Create(child, ctx);
            var dict = current as ResourceDictionary;
            if (dict != null)
            {
                var name = (string)child.Attribute(XName.Get("Name", X));
                dict[(string)child.Attribute(XName.Get("Key", X)) ?? name] = value;
                if (name != null) ctx.Scope[name] = value;
            }
            else if (current is IList) ((IList)current).Add(value);
            else p.SetValue(obj, Convert(value, p.PropertyType));
        }

        static DependencyProperty Attached(XName owner, string property)
        {
            var field = ResolveType(owner)?.GetField(property + "Property", BindingFlags.Public | BindingFlags.Static);
            return field == null ? null : (DependencyProperty)field.GetValue(null);
        }

        static void SetAttached(object obj, XName owner, string property, string value, Context ctx)
        {
            var dp = Attached(owner, property);
            if (dp != null && obj is DependencyObject) ((DependencyObject)obj).SetValue(dp, Convert(Resolve(value, ctx), dp.PropertyType));
        }

        static void SetProperty(object obj, PropertyInfo p, string text, Context ctx)
        {
            if (text.StartsWith("{Binding"))
            {
                var fe = (FrameworkElement)obj;
                // Only the text before the first comma is kept, so Mode, Converter, StringFormat
                // and the like are ignored, and the path is read as one property name with no dots
                // or indexers, unlike Silverlight's {Binding}, which honours them.
                string path = text.Substring(8).TrimEnd('}').Split(',')[0].Trim();
                if (path.StartsWith("Path=")) path = path.Substring(5);
                var b = new Binding(fe, p, path);
                fe.Bindings.Add(b);
                b.Refresh();
                return;
            }
            p.SetValue(obj, Convert(Resolve(text, ctx), p.PropertyType));
        }

        /// <summary>{StaticResource key}: the resources of the elements being built, then the application's, then the theme's.</summary>
        static object Resolve(string text, Context ctx)
        {
            // Markup extensions other than {StaticResource}, such as {x:Null} or
            // {TemplateBinding}, stay as literal text here, where Silverlight's XAML parser would
            // evaluate them.
            if (!text.StartsWith("{StaticResource")) return text;
            string key = text.Substring(15).TrimEnd('}').Trim();
            for (int i = ctx.Ancestors.Count - 1; i >= 0; i--)
            {
                var fe = ctx.Ancestors[i] as FrameworkElement;
                if (fe != null && fe.Resources.Contains(key)) return fe.Resources[key];
            }
            if (Application.Current != null && Application.Current.Resources.Contains(key)) return Application.Current.Resources[key];
            object v;
            if (Theme.TryGetValue(key, out v)) return v;
            throw new InvalidOperationException("Unknown resource " + key);
        }

        /// <summary>Plain type conversion of XAML text and bound values.</summary>
        internal static object Convert(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(string)) return value.ToString();
            string s = value as string;
            if (s == null) return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            if (underlying.IsEnum) return Enum.Parse(underlying, s);
            if (underlying == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (underlying == typeof(Color)) return ParseColor(s);
            if (typeof(Brush).IsAssignableFrom(underlying)) return new SolidColorBrush(ParseColor(s));
            if (typeof(ImageSource).IsAssignableFrom(underlying)) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            return System.Convert.ChangeType(s, underlying, CultureInfo.InvariantCulture);
        }

        static Color ParseColor(string s)
        {
            if (!s.StartsWith("#")) return (Color)typeof(Colors).GetProperty(s).GetValue(null);
            uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
            if (s.Length == 7) v |= 0xFF000000;
            return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        /// <summary>The default namespace names the platform's namespaces; clr-namespace: prefixes name a CLR namespace.</summary>
        static Type ResolveType(XName name)
        {
            return types.GetOrAdd(name, n =>
            {
                string ns = n.NamespaceName;
                string[] candidates = ns == Presentation || ns == "" ? DefaultNamespaces : new[] { ns.Substring(ns.IndexOf(':') + 1).Split(';')[0] };
                if (ns.Contains("assembly="))
                {
                    try { Assembly.Load(ns.Substring(ns.IndexOf("assembly=") + 9)); } catch (Exception) { }
                }
                return (from c in candidates
                        from a in AppDomain.CurrentDomain.GetAssemblies()
                        let t = a.GetType(c + "." + n.LocalName)
                        where t != null
                        select t).FirstOrDefault();
            });
        }
    }
}
