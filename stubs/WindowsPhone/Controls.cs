// Stand-in for the Windows Phone 7.1 SDK, not the platform: the controls the three parts and
// their XAML use, holding their values and raising their events, with nothing drawn.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point Position;
        /// <summary>
        /// GetPosition ignores relativeTo in this stub and gives the same stored point for any
        /// element. The platform gives the position relative to the element passed.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return Position; }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public int PlatformKeyCode { get; internal set; }
        public bool Handled { get; set; }
    }

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public UIElement ManipulationContainer { get; internal set; }
        public bool Handled { get; set; }
    }

    public class ManipulationDeltaEventArgs : ManipulationStartedEventArgs
    {
        public ManipulationDelta CumulativeManipulation { get; internal set; }
    }

    public class ManipulationCompletedEventArgs : ManipulationStartedEventArgs
    {
        public ManipulationDelta TotalManipulation { get; internal set; }
        public bool IsInertial { get; internal set; }
    }
}

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }

    public class Control : FrameworkElement
    {
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public double FontSize { get; set; } = 20;
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// Focus always returns true here and moves no focus. On the platform it returns false when
        /// the control cannot take focus.
        /// </summary>
        public bool Focus() { return true; }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        UIElement content;
        public UIElement Content
        {
            get { return content; }
            set { content = value; if (value != null) { value.ParentElement = this; (value as FrameworkElement)?.RefreshBindings(); } }
        }
        internal override IEnumerable<UIElement> TreeChildren { get { if (content != null) yield return content; } }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object content;
        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                var e = value as UIElement;
                if (e != null) { e.ParentElement = this; (e as FrameworkElement)?.RefreshBindings(); }
            }
        }
        internal override IEnumerable<UIElement> TreeChildren { get { if (content is UIElement) yield return (UIElement)content; } }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new ElementCollection<UIElement>(this); }
        public ElementCollection<UIElement> Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> TreeChildren { get { return Children; } }
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        UIElement child;
        public UIElement Child
        {
            get { return child; }
            set { child = value; if (value != null) { value.ParentElement = this; (value as FrameworkElement)?.RefreshBindings(); } }
        }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> TreeChildren { get { if (child != null) yield return child; } }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        string text = string.Empty;
        public string Text { get { return text; } set { text = value ?? string.Empty; } }
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class TextBox : Control
    {
        string text = string.Empty;
        public string Text
        {
            get { return text; }
            set
            {
                if (text == (value ?? string.Empty)) return;
                text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }
        public event TextChangedEventHandler TextChanged;
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }
        /// <summary>
        /// ScrollableHeight is fixed at 0 in this stub. The platform gives how far the content
        /// extends beyond the viewport.
        /// </summary>
        public double ScrollableHeight { get { return 0; } }
        /// <summary>
        /// The offset is stored exactly as given. The platform instead coerces it into the range 0
        /// to ScrollableHeight.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) { VerticalOffset = offset; }
    }

    /// <summary>Shows its items in a panel: data items through ItemTemplate or DisplayMemberPath.</summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        internal readonly StackPanel ItemsHost = new StackPanel();
        IEnumerable itemsSource;
        DataTemplate itemTemplate;

        public ItemsControl()
        {
            ItemsHost.ParentElement = this;
            Items = new ElementCollection<object>(this, Generate);
        }

        public ElementCollection<object> Items { get; }
        public string DisplayMemberPath { get; set; }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set { itemTemplate = value; Generate(); }
        }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged) ((INotifyCollectionChanged)itemsSource).CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged) ((INotifyCollectionChanged)value).CollectionChanged += SourceChanged;
                Generate();
            }
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) { Generate(); }

        internal IList View { get { return itemsSource != null ? itemsSource.Cast<object>().ToList() : (IList)Items.ToList(); } }

        /// <summary>Builds one container per item, as the real control does when its items change.</summary>
        internal void Generate()
        {
            ItemsHost.Children.Clear();
            foreach (var item in View)
            {
                var element = item as UIElement;
                if (element == null)
                {
                    var fe = itemTemplate != null ? (FrameworkElement)itemTemplate.LoadContent() : ItemText(DisplayMemberPath);
                    fe.DataContext = item;
                    element = fe;
                }
                ItemsHost.Children.Add(element);
            }
        }

        static TextBlock ItemText(string path)
        {
            var t = new TextBlock();
            t.Bindings.Add(new Binding(t, typeof(TextBlock).GetProperty("Text"), path));
            return t;
        }

        internal override IEnumerable<UIElement> TreeChildren { get { yield return ItemsHost; } }
    }

    public class ListBox : ItemsControl
    {
        readonly ScrollViewer scroller = new ScrollViewer();
        int selectedIndex = -1;

        public ListBox()
        {
            scroller.ParentElement = this;
            scroller.Content = ItemsHost;
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem { get { var v = View; return selectedIndex >= 0 && selectedIndex < v.Count ? v[selectedIndex] : null; } }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex) return;
                var removed = SelectedItem;
                selectedIndex = value;
                var added = SelectedItem;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(removed == null ? new object[0] : new[] { removed }, added == null ? new object[0] : new[] { added }));
            }
        }

        internal override IEnumerable<UIElement> TreeChildren { get { yield return scroller; } }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal override void Tap()
        {
            if (IsEnabled) Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        internal override void Tap()
        {
            base.Tap();
            if (NavigateUri != null) Microsoft.Phone.Controls.PhoneApplicationFrame.Current.Navigate(NavigateUri);
        }
    }

    public class RadioButton : ButtonBase
    {
        bool? isChecked = false;
        public string GroupName { get; set; }
        public event RoutedEventHandler Checked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (value != true) return;
                UIElement root = this;
                while (root.ParentElement != null) root = root.ParentElement;
                foreach (var other in VisualTreeHelper.Descendants(root).OfType<RadioButton>())
                    if (other != this && other.GroupName == GroupName) other.IsChecked = false;
                Checked?.Invoke(this, new RoutedEventArgs());
            }
        }

        internal override void Tap() { IsChecked = true; base.Tap(); }
    }

    public class MediaElement : FrameworkElement
    {
        public Uri Source { get; set; }
        public MediaElementState CurrentState { get; private set; }
        public event RoutedEventHandler CurrentStateChanged;

        /// <summary>
        /// Play goes straight to Playing through the dispatcher and loads no media. The Opening and
        /// Buffering states that the platform passes through never occur in this stub.
        /// </summary>
        public void Play() { SetState(MediaElementState.Playing); PhoneStandIn.Phone.Report("audio: " + Source); }
        public void Stop() { SetState(MediaElementState.Stopped); }

        void SetState(MediaElementState state)
        {
            Dispatcher.BeginInvoke(() => { CurrentState = state; CurrentStateChanged?.Invoke(this, new RoutedEventArgs()); });
        }
    }

    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped }
}

namespace System.Windows.Controls.Primitives
{
    public class RangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, (d, e) => ((RangeBase)d).ValueChanged?.Invoke(d, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue))));
        /// <summary>
        /// Minimum and Maximum are plain properties in this stub, so changing either one neither
        /// clamps Value again nor raises ValueChanged. The platform coerces Value whenever either
        /// bound changes.
        /// </summary>
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, value))); } }
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }
}

namespace System.Windows.Controls
{
    public class Slider : Primitives.RangeBase { }
    public class ProgressBar : Primitives.RangeBase { }
}
