// Stand-in for the Windows Phone 7.1 SDK, not the platform: dependency properties and the
// element base classes, with DataContext inheritance, name scopes and no layout or drawing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Markup
{
    /// <summary>Names the property that takes an element's child elements in XAML.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class DependencyProperty
    {
        internal string Name;
        internal PropertyMetadata Metadata;
        internal Type PropertyType;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Name = name, PropertyType = propertyType, Metadata = typeMetadata ?? new PropertyMetadata(null) };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }

        internal object Default
        {
            get
            {
                if (Metadata.DefaultValue != null) return Metadata.DefaultValue;
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) { DefaultValue = defaultValue; Callback = propertyChangedCallback; }
        internal object DefaultValue;
        internal PropertyChangedCallback Callback;
    }

    public class DependencyPropertyChangedEventArgs
    {
        public DependencyProperty Property { get; internal set; }
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get { return Dispatcher.UI; } }

        public object GetValue(DependencyProperty dp)
        {
            object v;
            return values.TryGetValue(dp, out v) ? v : dp.Default;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            // SetValue stores a value of any type without checking it against PropertyType. The
            // platform throws ArgumentException for a value of the wrong type.
            values[dp] = value;
            if (!Equals(old, value) && dp.Metadata.Callback != null)
                dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs { Property = dp, OldValue = old, NewValue = value });
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum TextWrapping { NoWrap, Wrap }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class RoutedEventArgs : EventArgs { }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; }
        public T NewValue { get; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public bool IsHitTestVisible { get; set; } = true;
        public CacheMode CacheMode { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event KeyEventHandler KeyUp;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        /// <summary>
        /// In this stub CaptureMouse always returns true and captures nothing, and
        /// ReleaseMouseCapture does nothing. On the platform capture can fail, and while it holds,
        /// mouse events go to the capturing element.
        /// </summary>
        public bool CaptureMouse() { return true; }
        public void ReleaseMouseCapture() { }

        internal UIElement ParentElement;

        /// <summary>The element's children in the tree, as VisualTreeHelper and the screen walk see them.</summary>
        internal virtual IEnumerable<UIElement> TreeChildren { get { yield break; } }

        /// <summary>The children and an attached context menu.</summary>
        internal IEnumerable<UIElement> Kids
        {
            get
            {
                foreach (var c in TreeChildren) yield return c;
                if (AttachedMenu != null) yield return AttachedMenu;
            }
        }
        internal UIElement AttachedMenu;

        internal bool HasTapHandlers { get { return MouseLeftButtonUp != null || ManipulationCompleted != null; } }

        /// <summary>A finger that goes down and up at one point, bubbling up until handled.</summary>
        internal virtual void Tap()
        {
            Touch(new Point(0, 0));
        }

        /// <summary>A finger moved sideways by dx, as a swipe: manipulation events with the translation.</summary>
        internal void Touch(Point translation)
        {
            var down = new MouseButtonEventArgs();
            var start = new ManipulationStartedEventArgs { ManipulationContainer = this };
            var delta = new ManipulationDeltaEventArgs { ManipulationContainer = this, CumulativeManipulation = new ManipulationDelta { Translation = translation } };
            var done = new ManipulationCompletedEventArgs { ManipulationContainer = this, TotalManipulation = new ManipulationDelta { Translation = translation }, IsInertial = translation.X != 0 };
            var up = new MouseButtonEventArgs { Position = translation };
            for (var e = this; e != null && !down.Handled; e = e.ParentElement) e.MouseLeftButtonDown?.Invoke(e, down);
            for (var e = this; e != null && !start.Handled; e = e.ParentElement) e.ManipulationStarted?.Invoke(e, start);
            if (translation.X != 0) for (var e = this; e != null && !delta.Handled; e = e.ParentElement) e.ManipulationDelta?.Invoke(e, delta);
            for (var e = this; e != null && !up.Handled; e = e.ParentElement) e.MouseLeftButtonUp?.Invoke(e, up);
            for (var e = this; e != null && !done.Handled; e = e.ParentElement) e.ManipulationCompleted?.Invoke(e, done);
        }

        internal void RaiseKeyUp(int code) { KeyUp?.Invoke(this, new KeyEventArgs { PlatformKeyCode = code }); }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        ResourceDictionary resources;
        public ResourceDictionary Resources { get { return resources ?? (resources = new ResourceDictionary()); } }

        /// <summary>Names registered by the XAML this element is the root of.</summary>
        internal Dictionary<string, object> NameScope;
        internal readonly List<Data.Binding> Bindings = new List<Data.Binding>();

        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.ParentElement)
            {
                var fe = e as FrameworkElement;
                object found;
                if (fe != null && fe.NameScope != null)
                    return fe.NameScope.TryGetValue(name, out found) ? found : null;
            }
            return null;
        }

        bool hasDataContext;
        object dataContext;
        public object DataContext
        {
            get
            {
                if (hasDataContext) return dataContext;
                var p = ParentElement as FrameworkElement;
                return p == null ? null : p.DataContext;
            }
            set
            {
                dataContext = value;
                hasDataContext = true;
                RefreshBindings();
            }
        }

        /// <summary>Re-reads every binding here and below that takes this DataContext.</summary>
        internal void RefreshBindings()
        {
            foreach (var b in Bindings.ToArray()) b.Refresh();
            foreach (var c in Kids.OfType<FrameworkElement>())
                if (!c.hasDataContext || c.Bindings.Count > 0) c.RefreshBindings();
        }

        internal void RaiseLoaded(bool loaded)
        {
            if (loaded) Loaded?.Invoke(this, new RoutedEventArgs());
            else Unloaded?.Invoke(this, new RoutedEventArgs());
            foreach (var c in Kids.OfType<FrameworkElement>().ToArray()) c.RaiseLoaded(loaded);
        }
    }

    /// <summary>A list that makes its owner the parent of each element put in it.</summary>
    public class ElementCollection<T> : Collection<T>
    {
        readonly UIElement owner;
        readonly Action changed;
        internal ElementCollection(UIElement owner, Action changed = null) { this.owner = owner; this.changed = changed; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            var e = item as UIElement;
            if (e != null)
            {
                e.ParentElement = owner;
                (e as FrameworkElement)?.RefreshBindings();
            }
            changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            var e = this[index] as UIElement;
            if (e != null) e.ParentElement = null;
            base.RemoveItem(index);
            changed?.Invoke();
        }

        protected override void ClearItems()
        {
            foreach (var e in this.OfType<UIElement>()) e.ParentElement = null;
            base.ClearItems();
            changed?.Invoke();
        }
    }

    public class ResourceDictionary
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        public object this[object key]
        {
            get { object v; return items.TryGetValue(key, out v) ? v : null; }
            set { items[key] = value; }
        }
        public bool Contains(object key) { return items.ContainsKey(key); }
    }
}
