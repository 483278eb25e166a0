// Stand-in for the Windows Phone 7.1 SDK, not the platform: the phone's own part, driven by
// the phone host and the tests in-process. It starts the app as the phone does, runs its UI
// thread until idle, shows the screen as text and takes taps, keys, swipes and the back key.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneStandIn
{
    public static class Phone
    {
        static bool network = true;
        static string proxy;
        static readonly List<object> ids = new List<object>();

        /// <summary>Answers each message box; by default records it and takes the next of Answers, else OK.</summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> MessageBoxHandler = (text, caption, button) =>
        {
            Messages.Add(text);
            return Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.OK;
        };
        public static readonly List<string> Messages = new List<string>();
        public static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        /// <summary>What the launchers and the media element opened, in order.</summary>
        public static readonly List<string> Reports = new List<string>();

        /// <summary>Why the app ended, or null while it runs.</summary>
        public static string ExitReason { get; private set; }
        public static bool Away { get; private set; }
        public static Application App { get; private set; }
        public static PhoneApplicationPage Page { get { return PhoneApplicationFrame.Current?.Page; } }

        /// <summary>The phone's proxy setting: web requests go through the server at this URL.</summary>
        public static void SetProxy(string url) { proxy = url; ApplyNetwork(); }

        /// <summary>With the network off every web request fails to connect.</summary>
        public static bool Network
        {
            get { return network; }
            set { network = value; ApplyNetwork(); }
        }

        static void ApplyNetwork()
        {
            WebRequest.DefaultWebProxy = !network ? new WebProxy("http://127.0.0.1:9") : proxy == null ? null : new WebProxy(proxy);
        }

        /// <summary>Starts the app on the calling thread, which becomes the UI thread, as the phone does.</summary>
        /// <summary>Makes the calling thread the phone's UI thread, with nothing running yet.</summary>
        public static void Boot()
        {
            ExitReason = null;
            Away = false;
            Dispatcher.UI.Attach();
            IsolatedStorageSettings.Reload();
        }

        public static void Start(Type appType)
        {
            Boot();
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"));
            string start = (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage");
            Run(() =>
            {
                try { App = (Application)Activator.CreateInstance(appType); }
                catch (TargetInvocationException e) { throw e.InnerException; }
                Service.RaiseLaunching();
                PhoneApplicationFrame.Current.Go(new Uri("/" + start, UriKind.Relative));
            });
        }

        static PhoneApplicationService Service { get { return PhoneApplicationService.Current; } }

        /// <summary>Empties the isolated store: a fresh phone.</summary>
        public static void Wipe()
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (var f in store.GetFileNames()) store.DeleteFile(f);
            foreach (var d in store.GetDirectoryNames()) DeleteDir(store, d);
            IsolatedStorageSettings.Reload();
        }

        static void DeleteDir(IsolatedStorageFile store, string dir)
        {
            foreach (var f in store.GetFileNames(dir + "/*")) store.DeleteFile(dir + "/" + f);
            foreach (var d in store.GetDirectoryNames(dir + "/*")) DeleteDir(store, dir + "/" + d);
            store.DeleteDirectory(dir);
        }

        /// <summary>Runs an action on the UI thread as the phone would, then until idle.</summary>
        static void Run(Action action)
        {
            if (ExitReason != null) return;
            try { action(); } catch (Exception e) { Fail(e); }
            RunUntilIdle();
        }

        static void Fail(Exception e)
        {
            if (App != null && App.Handle(e)) return;
            End("unhandled exception: " + e.Message);
        }

        static void End(string reason)
        {
            ExitReason = reason;
            Dispatcher.UI.Attach();
        }

        /// <summary>Runs queued work and due timers until nothing is queued or in flight for a quiet spell.</summary>
        public static void RunUntilIdle(int quietMs = 100)
        {
            var d = Dispatcher.UI;
            DateTime? quiet = null;
            var end = DateTime.UtcNow.AddSeconds(60);
            while (ExitReason == null)
            {
                if (d.RunOnce(Fail)) quiet = null;
                else if (!d.IsIdle) quiet = null;
                else if (quiet == null) quiet = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quiet.Value).TotalMilliseconds >= quietMs) return;
                if (DateTime.UtcNow > end) throw new TimeoutException("The app did not become idle.");
                d.Wait(2);
            }
        }

        /// <summary>Lets time pass with the UI thread running.</summary>
        public static void Wait(int ms)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (ExitReason == null && DateTime.UtcNow < end)
            {
                Dispatcher.UI.RunOnce(Fail);
                Dispatcher.UI.Wait(2);
            }
            RunUntilIdle();
        }

        /// <summary>A launcher opened something: the page is left for app://external/ and the app deactivated.</summary>
        internal static void Leave(string what)
        {
            Report(what);
            Dispatcher.UI.BeginInvoke(Home);
        }

        internal static void Report(string what) { Reports.Add(what); }

        static void Home()
        {
            if (Away) return;
            Away = true;
            var page = Page;
            var external = new Uri("app://external/");
            page?.Leaving(external, NavigationMode.New);
            page?.NavigatedFrom(external, null, NavigationMode.New);
            Service.RaiseDeactivated();
        }

        public static void Deactivate() { Run(Home); }

        public static void Activate()
        {
            Run(() =>
            {
                if (!Away) return;
                Away = false;
                Service.RaiseActivated();
                Page?.NavigatedTo(new NavigationEventArgs(Page, Page.Uri) { NavigationMode = NavigationMode.Back });
            });
        }

        /// <summary>The hardware back key: the page may cancel; with nothing to go back to the app closes.</summary>
        public static void Back()
        {
            Run(() =>
            {
                if (Page.BackKeyCancelled()) return;
                if (!PhoneApplicationFrame.Current.Back()) Close();
            });
        }

        public static void Close()
        {
            if (ExitReason != null) return;
            try { Service.RaiseClosing(); } catch (Exception e) { Fail(e); }
            End("closed");
        }

        /// <summary>Opens a page by deep link, as a pinned tile does.</summary>
        public static void Open(string uri) { Run(() => PhoneApplicationFrame.Current.Navigate(new Uri(uri, UriKind.Relative))); }

        /// <summary>A named element, a #number from the last screen, or an application bar item by its text.</summary>
        public static object Find(string name)
        {
            int n;
            if (name.StartsWith("#") && int.TryParse(name.Substring(1), out n) && n > 0 && n <= ids.Count) return ids[n - 1];
            var page = Page;
            if (page == null) return null;
            var named = new[] { page }.Concat(VisualTreeHelper.Descendants(page)).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
            if (named != null) return named;
            if (page.FindName(name) != null) return page.FindName(name);
            var bar = page.ApplicationBar;
            return bar == null ? null : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(b => b.Text == name);
        }

        static T Get<T>(string name) where T : class
        {
            var found = Find(name) as T;
            if (found == null) throw new ArgumentException("No " + typeof(T).Name + " named " + name + " on this screen.");
            return found;
        }

        public static void Tap(string name)
        {
            var target = Find(name);
            if (target == null) throw new ArgumentException("Nothing named " + name + " on this screen.");
            Tap(target);
        }

        /// <summary>Taps an element or an application bar item.</summary>
        public static void Tap(object target)
        {
            Run(() =>
            {
                if (target is ApplicationBarMenuItem) ((ApplicationBarMenuItem)target).RaiseClick();
                else ((UIElement)target).Tap();
            });
        }

        public static void Select(string list, int index)
        {
            var target = Get<ItemsControl>(list);
            Run(() =>
            {
                if (target is ListBox) ((ListBox)target).SelectedIndex = index;
                else if (target is Pivot) ((Pivot)target).SelectedIndex = index;
                else ((Panorama)target).SelectedIndex = index;
            });
        }

        /// <summary>Types into a text box, or sets a slider to the typed number.</summary>
        public static void Type(string box, string text)
        {
            var e = Get<Control>(box);
            Run(() =>
            {
                if (e is RangeBase) ((RangeBase)e).Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                else ((TextBox)e).Text = text;
            });
        }
        public static void Key(string box, int platformKeyCode) { var e = Get<UIElement>(box); Run(() => e.RaiseKeyUp(platformKeyCode)); }

        /// <summary>A finger drawn 200 pixels left or right: a pivot turns, anything else gets the manipulation.</summary>
        public static void Swipe(string name, string direction)
        {
            var e = Get<UIElement>(name);
            int step = direction == "left" ? 1 : -1;
            Run(() =>
            {
                var items = e as ItemsControl;
                if (e is Pivot) ((Pivot)e).SelectedIndex = (((Pivot)e).SelectedIndex + step + items.View.Count) % items.View.Count;
                else if (e is Panorama) ((Panorama)e).SelectedIndex = (((Panorama)e).SelectedIndex + step + items.View.Count) % items.View.Count;
                else e.Touch(new Point(-200 * step, 0));
            });
        }

        /// <summary>The screen as text: visible texts, boxes, buttons, lists through their templates, images and the application bar.</summary>
        public static string Screen()
        {
            if (ExitReason != null) return "(app ended: " + ExitReason + ")\n";
            var page = Page;
            if (page == null) return "(no page)\n";
            ids.Clear();
            var sb = new StringBuilder();
            sb.AppendLine((Away ? "(in the background) " : "") + "== " + page.Uri + " ==");
            Print(page, sb, "");
            var bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                var items = bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>());
                sb.AppendLine("appbar: " + string.Join(" ", items.Select(b => "[" + b.Text + (b.IsEnabled ? "" : " (off)") + "]")));
            }
            return sb.ToString();
        }

        static void Print(UIElement e, StringBuilder sb, string indent)
        {
            if (e.Visibility == Visibility.Collapsed) return;
            var text = Describe(e);
            if (text != null) sb.AppendLine(indent + text);
            var list = e as ItemsControl;
            if (list != null && !(e is Pivot) && !(e is Panorama) && !(e is Microsoft.Phone.Controls.ContextMenu))
            {
                int i = 0;
                foreach (var item in list.ItemsHost.Children)
                    sb.AppendLine(indent + "  " + i++ + ": " + string.Join(" | ", Flat(item)));
                return;
            }
            foreach (var c in e.Kids) Print(c, sb, indent + (text != null ? "  " : ""));
        }

        static IEnumerable<string> Flat(UIElement e)
        {
            if (e.Visibility == Visibility.Collapsed) yield break;
            var text = Describe(e);
            if (text != null) yield return text;
            foreach (var c in e.Kids)
                foreach (var t in Flat(c)) yield return t;
        }

        static string Describe(UIElement e)
        {
            var fe = e as FrameworkElement;
            string label = fe != null && !string.IsNullOrEmpty(fe.Name) && !(e is PhoneApplicationPage) ? "[" + fe.Name + "] " : null;
            if (label == null && (e is ButtonBase || e.HasTapHandlers))
            {
                ids.Add(e);
                label = "[#" + ids.Count + "] ";
            }
            string text = null;
            if (e is TextBlock) text = ((TextBlock)e).Text.Length > 0 ? ((TextBlock)e).Text : null;
            else if (e is TextBox) text = "textbox: \"" + ((TextBox)e).Text + "\"";
            else if (e is RadioButton) text = (((RadioButton)e).IsChecked == true ? "(x) " : "( ) ") + ((RadioButton)e).Content;
            else if (e is Microsoft.Phone.Controls.MenuItem) text = "menu: " + ((Microsoft.Phone.Controls.MenuItem)e).Header;
            else if (e is ButtonBase) text = "button: " + ((ButtonBase)e).Content + (((ButtonBase)e).IsEnabled ? "" : " (off)");
            else if (e is Slider) text = "slider: " + ((Slider)e).Value;
            else if (e is Image && ((Image)e).Source is BitmapImage)
            {
                var b = (BitmapImage)((Image)e).Source;
                text = "[image " + (b.UriSource == null ? "" : b.UriSource + " ") + b.PixelWidth + "x" + b.PixelHeight + "]";
            }
            else if (e is WebBrowser) text = "web: " + ((WebBrowser)e).Source;
            else if (e is Pivot) text = "pivot: " + ((Pivot)e).Title + " (item " + ((Pivot)e).SelectedIndex + ")";
            else if (e is Panorama) text = "panorama: " + ((Panorama)e).Title + " (item " + ((Panorama)e).SelectedIndex + ")";
            else if (e is PivotItem) text = "-- " + ((PivotItem)e).Header + " --";
            else if (e is PanoramaItem) text = "-- " + ((PanoramaItem)e).Header + " --";
            else if (e is ItemsControl && label != null) text = "list:";
            return text == null ? (e.HasTapHandlers ? label.TrimEnd() : null) : label + text;
        }
    }
}
