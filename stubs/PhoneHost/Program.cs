// Stand-in for the phone, not the platform: starts the magazine server stand-in on a free localhost
// port, points the phone's proxy setting at it, starts the app as the phone does and shows each
// screen as text. Commands, one a line: show, tap NAME, select LIST N, type BOX TEXT, key BOX CODE,
// swipe NAME left|right, back, open /Page.xaml?query, wait MS, network on|off, home, return, quit.
// A message box prints its text and takes the next line (ok/cancel) as the answer.
// Options: --fresh starts a new phone, --offline starts it with the network off.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using PhoneStandIn;

namespace PhoneHost
{
    static class Program
    {
        static int reported;

        static void Main(string[] args)
        {
            string folder = Path.Combine(Directory.GetCurrentDirectory(), "phone");
            if (args.Contains("--fresh") && Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            var server = MagazineServer.Server.Start(0, folder);
            Phone.SetProxy(server.Urls.First());
            Phone.MessageBoxHandler = (text, caption, button) =>
            {
                Console.WriteLine("message: " + caption + (caption.Length > 0 ? ": " : "") + text + (button == MessageBoxButton.OKCancel ? " [ok/cancel]" : " [ok]"));
                string answer = Console.ReadLine();
                return button == MessageBoxButton.OKCancel && answer != null && answer.Trim() == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK;
            };
            Phone.Network = !args.Contains("--offline");
            Phone.Start(typeof(QUAVERIA.Phone.Phone7Client.App));
            Show();
            string line;
            while (Phone.ExitReason == null && (line = Console.ReadLine()) != null)
            {
                var a = line.Trim().Split(' ', 3);
                try
                {
                    switch (a[0])
                    {
                        case "show": break;
                        case "tap": Phone.Tap(a[1]); break;
                        case "select": Phone.Select(a[1], int.Parse(a[2])); break;
                        case "type": Phone.Type(a[1], a.Length > 2 ? a[2] : string.Empty); break;
                        case "key": Phone.Key(a[1], int.Parse(a[2])); break;
                        case "swipe": Phone.Swipe(a[1], a[2]); break;
                        case "back": Phone.Back(); break;
                        case "open": Phone.Open(a[1]); break;
                        case "wait": Phone.Wait(int.Parse(a[1])); break;
                        case "network": Phone.Network = a[1] == "on"; break;
                        case "home": Phone.Deactivate(); break;
                        case "return": Phone.Activate(); break;
                        case "quit": Phone.Close(); break;
                        default: Console.WriteLine("unknown command: " + a[0]); continue;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                Show();
            }
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            server.StopAsync().Wait();
        }

        static void Show()
        {
            foreach (var r in Phone.Reports.Skip(reported)) Console.WriteLine("opened " + r);
            reported = Phone.Reports.Count;
            Console.Write(Phone.Screen());
        }
    }
}
