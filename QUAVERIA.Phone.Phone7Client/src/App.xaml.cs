/*
 * Sets up the application object: it builds the root navigation frame and keeps the service roots,
 * the request query string and the user id in static fields that pages read. On launch those
 * fields are filled fresh, the network is checked, old data is migrated and a deferred cache clean
 * may run. On deactivation the fields are saved to RuntimeStatus and on activation read back, so a
 * resumed app carries the same values. Closing wipes that saved state.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class App : Application
    {
        public static bool LoadNew = false;

        /// <summary>The app's own version, e.g. "1.5.0".</summary>
        public static readonly string Version = new System.Reflection.AssemblyName(typeof(App).Assembly.FullName).Version.ToString(3);

        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Null until Application_Launching sets them; Application_Activated restores them, or sets
        /// them to an empty string if nothing was saved.
        /// </summary>
        public static string InterfaceUrlRoot = null;
        public static string ArticleImageUrlRoot = null;
        private static string _UrlParameter;
        public static string UrlParameter
        {
            get { return _UrlParameter; }
            set
            {
                // The value must hold at least three newline-separated parts: uid, sid and client
                // version. For example, "12\nab\n1.5" sets uid to 12 and the parameter to
                // ?uid=12&sid=ab&clientversion=1.5&platform=wp. A non-numeric first part throws
                // FormatException, and fewer than three parts throw IndexOutOfRangeException after
                // uid has already been set.
                string[] aryValue = value.Split('\n');
                uid = int.Parse(aryValue[0]);
                _UrlParameter = string.Format("?uid={0}&sid={1}&clientversion={2}&platform=wp", aryValue[0], aryValue[1], aryValue[2]);
            }
        }

        public static int uid { get; set; }

        public App()
        {
            this.UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(Application_UnhandledException);

            // The frame rate counter and memory diagnostics run only under a debugger or when the
            // device ID equals one fixed value.
            if (Debugger.IsAttached || Assist.Info.GetDriverID == "OkpryveDX0q8NUmrAIzh/HPpWhc=")
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                Assist.Ctrl.MemoryDiagnosticsHelper.Start(TimeSpan.FromMilliseconds(500), true);
            }

            InitializeComponent();

            // Builds RootFrame; it becomes RootVisual only after its first navigation, in
            // CompleteInitializePhoneApplication.
            InitializePhoneApplication();
        }

        private void Application_Launching(object sender, Microsoft.Phone.Shell.LaunchingEventArgs e)
        {
            InterfaceUrlRoot = "http://interface.magazine.example";
            ArticleImageUrlRoot = "http://images.magazine.example/cms/newmag/Image/";

            // Without a network, a returning user (one with a saved UserID) may choose offline
            // mode, while a first-time user cannot. The thrown exception reaches
            // Application_UnhandledException, which does not mark it handled, so the start ends
            // there.
            if (!Assist.Net.NetworkStatus.HasNetwork)
            {
                if (Assist.IO.AppSettings.ContainsKey("UserID"))
                {
                    MessageBoxResult result = MessageBox.Show("是否使用离线模式启动",
                                    "您的手机目前没有接入网络",
                                    MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.Cancel)
                    {
                        throw new Exception("Network No Connection");
                    }
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show("首次使用不能使用离线模式，请先接入网络。",
                                    "您的手机目前没有接入网络",
                                    MessageBoxButton.OK);
                    throw new Exception("Network No Connection");
                }
            }

            // Data from older versions is migrated first; the cache cleaning that the settings
            // page defers runs on the first start with a network.
            new QUAVERIA.Phone.BLLib.Adapter.VerCommander().CheckVer(Version);
            // The flag defaults to false when absent and is reset only after a cleaning run, so it
            // survives launches without a network.
            if (Assist.Net.NetworkStatus.HasNetwork && Assist.IO.AppSettings.Get<bool>(Assist.IO.AppSettings.Key_CleanBufferFile, false))
            {
                new QUAVERIA.Phone.BLLib.Data.StorageFile().CleanBufferFile();
                Assist.IO.AppSettings.Set<bool>(Assist.IO.AppSettings.Key_CleanBufferFile, false);
            }
            Assist.IO.AppSettings.Save();
        }

        private void Application_Activated(object sender, Microsoft.Phone.Shell.ActivatedEventArgs e)
        {
            // If the process ended while deactivated, the statics are back at their defaults, so
            // the values from Application_Deactivated are read back, with uid falling back to 1.
            // _UrlParameter is set directly, because the UrlParameter setter expects the raw
            // newline-separated input, not the finished query string.
            InterfaceUrlRoot = Assist.IO.RuntimeStatus.Get(Assist.IO.RuntimeStatus.Key_InterfaceUrlRoot, string.Empty);
            ArticleImageUrlRoot = Assist.IO.RuntimeStatus.Get(Assist.IO.RuntimeStatus.Key_ArticleImageUrlRoot, string.Empty);
            _UrlParameter = Assist.IO.RuntimeStatus.Get(Assist.IO.RuntimeStatus.Key_UrlParameter, string.Empty);
            uid = Assist.IO.RuntimeStatus.Get(Assist.IO.RuntimeStatus.Key_UID, 1);
        }

        private void Application_Deactivated(object sender, Microsoft.Phone.Shell.DeactivatedEventArgs e)
        {
            Assist.IO.RuntimeStatus.Set(Assist.IO.RuntimeStatus.Key_UID, uid);
            Assist.IO.RuntimeStatus.Set(Assist.IO.RuntimeStatus.Key_InterfaceUrlRoot, InterfaceUrlRoot);
            Assist.IO.RuntimeStatus.Set(Assist.IO.RuntimeStatus.Key_ArticleImageUrlRoot, ArticleImageUrlRoot);
            // Stores the finished query string, which is the form Application_Activated writes
            // back into _UrlParameter.
            Assist.IO.RuntimeStatus.Set(Assist.IO.RuntimeStatus.Key_UrlParameter, _UrlParameter);

            Assist.IO.RuntimeStatus.Save();
        }

        private void Application_Closing(object sender, Microsoft.Phone.Shell.ClosingEventArgs e)
        {
            // On a full exit the saved session state is wiped, since the next start goes through
            // Application_Launching and fills the fields fresh.
            Assist.IO.RuntimeStatus.ClearAll();
            Assist.IO.RuntimeStatus.Save();
        }

        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        /// <summary>
        /// Makes InitializePhoneApplication create the frame and attach its handlers once only.
        /// </summary>
        private bool phoneApplicationInitialized = false;

        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            RootFrame = new TransitionFrame();
            RootFrame.Navigated += new System.Windows.Navigation.NavigatedEventHandler(CompleteInitializePhoneApplication);
            RootFrame.NavigationFailed += new System.Windows.Navigation.NavigationFailedEventHandler(RootFrame_NavigationFailed);

            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
           
            // Assigning RootVisual only after the first page has navigated keeps an empty frame
            // from showing. The handler then unsubscribes itself, so later navigations skip it.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

    }
}
