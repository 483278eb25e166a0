// Stand-in for the Windows Phone 7.1 SDK, not the platform: the application, its lifetime
// service, the frame with its pages and back stack, the application bar and message boxes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml.Linq;
using PhoneStandIn;

namespace System.Windows
{
    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) { Data.XamlLoader.Load(component, resourceLocator); }

        /// <summary>True when the application handled the exception; otherwise the phone ends it.</summary>
        internal bool Handle(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    /// <summary>The phone shows the box and waits; here the host answers it.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) { return Show(messageBoxText, string.Empty, MessageBoxButton.OK); }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return Phone.MessageBoxHandler(messageBoxText, caption, button);
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        /// <summary>
        /// Setting this changes nothing in this stub; on the phone it turns on the frame-rate
        /// counters drawn over the application.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public Uri Uri { get; internal set; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Uri Uri { get; internal set; }
        public Exception Exception { get; internal set; }
        public bool Handled { get; set; }
    }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace Microsoft.Phone.Controls
{
    /// <summary>Shows one page at a time; navigation runs on the dispatcher as on the phone.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Current;
        internal readonly Stack<PhoneApplicationPage> BackStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame() { Current = this; }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;
        public bool CanGoBack { get { return BackStack.Count > 0; } }
        public Uri CurrentSource { get; private set; }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Go(source));
            return true;
        }

        public void GoBack() { Dispatcher.BeginInvoke(() => Back()); }

        internal PhoneApplicationPage Page { get { return Content as PhoneApplicationPage; } }

        internal void Go(Uri uri)
        {
            var old = Page;
            if (old != null && old.Leaving(uri, NavigationMode.New)) return;
            string path = uri.OriginalString.Split('?')[0];
            var type = PageType(path);
            if (type == null)
            {
                var failed = new NavigationFailedEventArgs { Uri = uri, Exception = new InvalidOperationException("No page " + path) };
                NavigationFailed?.Invoke(this, failed);
                if (!failed.Handled) throw failed.Exception;
                return;
            }
            PhoneApplicationPage page;
            try { page = (PhoneApplicationPage)Activator.CreateInstance(type); }
            catch (TargetInvocationException e) { throw e.InnerException; }
            if (old != null)
            {
                old.NavigatedFrom(uri, page, NavigationMode.New);
                BackStack.Push(old);
                old.RaiseLoaded(false);
            }
            page.Uri = uri;
            Show(page, NavigationMode.New);
        }

        /// <summary>Leaves the page for the one below it; false when nothing is below.</summary>
        internal bool Back()
        {
            if (!CanGoBack) return false;
            var old = Page;
            var previous = BackStack.Peek();
            if (old.Leaving(previous.Uri, NavigationMode.Back)) return true;
            BackStack.Pop();
            old.NavigatedFrom(previous.Uri, previous, NavigationMode.Back);
            old.RaiseLoaded(false);
            Show(previous, NavigationMode.Back);
            return true;
        }

        void Show(PhoneApplicationPage page, NavigationMode mode)
        {
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext();
            var query = page.Uri.OriginalString.Split(new[] { '?' }, 2);
            if (query.Length == 2)
                foreach (var pair in query[1].Split('&').Where(p => p.Length > 0))
                {
                    var kv = pair.Split(new[] { '=' }, 2);
                    page.NavigationContext.QueryString[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty;
                }
            Content = page;
            CurrentSource = page.Uri;
            var args = new NavigationEventArgs(page, page.Uri) { NavigationMode = mode };
            Navigated?.Invoke(this, args);
            page.NavigatedTo(args);
            page.RaiseLoaded(true);
        }

        /// <summary>The page class whose XAML the path names, read from x:Class in the application's resources.</summary>
        static Type PageType(string path)
        {
            var assembly = Application.Current.GetType().Assembly;
            using (var s = assembly.GetManifestResourceStream(path.TrimStart('/')))
            {
                if (s == null) return null;
                var cls = (string)XDocument.Load(s).Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
                return assembly.GetType(cls);
            }
        }
    }

    /// <summary>
    /// No page transitions run here: the toolkit's TransitionFrame animates between pages, while
    /// this one navigates exactly as PhoneApplicationFrame does.
    /// </summary>
    public class TransitionFrame : PhoneApplicationFrame { }

    public class PhoneApplicationPage : UserControl
    {
        internal Uri Uri;
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public Microsoft.Phone.Shell.IApplicationBar ApplicationBar { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        /// <summary>Raises OnNavigatingFrom; true when the page cancels.</summary>
        internal bool Leaving(Uri uri, NavigationMode mode)
        {
            var e = new NavigatingCancelEventArgs { Uri = uri, NavigationMode = mode };
            OnNavigatingFrom(e);
            return e.Cancel;
        }

        internal void NavigatedFrom(Uri uri, object content, NavigationMode mode) { OnNavigatedFrom(new NavigationEventArgs(content, uri) { NavigationMode = mode }); }
        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }

        internal bool BackKeyCancelled()
        {
            var e = new CancelEventArgs();
            OnBackKeyPress(e);
            return e.Cancel;
        }
    }

    public class Pivot : ItemsControl
    {
        public object Title { get; set; }
        /// <summary>
        /// A plain value in this stub: setting it moves to no item and raises no SelectionChanged,
        /// unlike the phone's Pivot.
        /// </summary>
        public int SelectedIndex { get; set; }
    }

    public class Panorama : ItemsControl
    {
        public object Title { get; set; }
        public object DefaultItem { get; set; }
        public int SelectedIndex { get; set; }
    }

    public class PivotItem : ContentControl { public object Header { get; set; } }
    public class PanoramaItem : ContentControl { public object Header { get; set; } }

    /// <summary>Keeps the page it is sent to and reports it loaded; nothing is shown.</summary>
    public class WebBrowser : Control
    {
        public Uri Source { get; private set; }
        public event System.Windows.Navigation.LoadCompletedEventHandler LoadCompleted;

        public void Navigate(Uri uri)
        {
            Source = uri;
            // No page is fetched or rendered: LoadCompleted is queued at once with null content,
            // where the phone's browser control raises it only after the page has loaded.
            Dispatcher.BeginInvoke(() => LoadCompleted?.Invoke(this, new NavigationEventArgs(null, uri)));
        }
    }

    public class ContextMenu : ItemsControl { }

    public class MenuItem : ButtonBase
    {
        public object Header { get; set; }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService),
            new PropertyMetadata(null, (d, e) =>
            {
                var menu = (ContextMenu)e.NewValue;
                ((UIElement)d).AttachedMenu = menu;
                menu.ParentElement = (UIElement)d;
            }));
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        /// <summary>
        /// A plain in-memory dictionary: nothing is serialised, so values need not be serialisable
        /// here as they must be on the phone, and each new service starts with it empty.
        /// </summary>
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void RaiseClick() { if (IsEnabled) Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}
