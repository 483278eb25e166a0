/*
 * Test support for driving the phone app: a module initializer points the isolated store at a
 * per-process temp folder, and `PhoneFolder.Fresh` resets the phone's store, network, proxy and
 * queues. `LocalServer` is a minimal HTTP server that records each request target and answers from
 * a swappable handler. `AppRun.Launch` starts the magazine server once per process, resets or
 * keeps the phone state, routes the app through that server as a proxy and starts the app. Test
 * parallelization is disabled because all of this is process-wide static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Microsoft.Phone.Shell;
using PhoneStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class PhoneFolder
    {
        /// <summary>The isolated store follows XDG_DATA_HOME, read once per process: one folder for the test run.</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            // The process id keeps concurrent test processes in separate folders.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "phone-tests-" + Environment.ProcessId));
        }

        /// <summary>A fresh phone: an empty store, the network on, no proxy, a new lifetime service.</summary>
        internal static void Fresh()
        {
            Phone.Boot();
            Phone.Wipe();
            Phone.SetProxy(null);
            Phone.Network = true;
            Phone.Messages.Clear();
            Phone.Answers.Clear();
            Phone.Reports.Clear();
            new PhoneApplicationService();
        }
    }

    /// <summary>A small HTTP server on a free localhost port that also takes proxy-form requests.</summary>
    sealed class LocalServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port; `Url` reads back the one assigned.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The server thread adds to this under a lock, so readers should lock it too.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        /// <summary>
        /// Read for each request, so a test can swap it between requests.
        /// </summary>
        public Func<string, string, (int, byte[])> Handler;

        public LocalServer(Func<string, string, (int, byte[])> handler)
        {
            Handler = handler;
            listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public static (int, byte[]) Text(string s) { return (200, Encoding.UTF8.GetBytes(s)); }

        void Serve()
        {
            try
            {
                while (true)
                {
                    // Connections are served one at a time, one request each.
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)stream.ReadByte());
                        var lines = head.ToString().Split("\r\n");
                        int length = 0;
                        // "Content-Length:" is 15 characters, and `int.Parse` accepts the leading
                        // space, so "Content-Length: 42" gives 42; without the header the body is
                        // empty.
                        foreach (var l in lines) if (l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(l.Substring(15));
                        var body = new byte[length];
                        // `Read` may return fewer bytes than asked, hence the loop.
                        for (int read = 0; read < length;) read += stream.Read(body, read, length - read);
                        // The second token of the request line is "/path" for a direct request, or
                        // the full URL for a proxy-form request.
                        var target = lines[0].Split(' ')[1];
                        lock (Requests) Requests.Add(target);
                        var (status, bytes) = Handler(target, Encoding.UTF8.GetString(body));
                        // The reason phrase is a fixed token, and "Connection: close" matches the
                        // one-request-per-connection loop.
                        var reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " X\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(reply);
                        stream.Write(bytes);
                    }
                }
            }
            catch (Exception) { }
        }

        public void Dispose() { listener.Stop(); }
    }
}

namespace Tests
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.AspNetCore.Builder;

    /// <summary>Starts the app as the phone does, with the magazine server stand-in behind the proxy setting.</summary>
    static class AppRun
    {
        /// <summary>
        /// Started once and shared by every later launch in the process.
        /// </summary>
        static WebApplication server;
        static readonly string folder = Path.Combine(Path.GetTempPath(), "magazine-server-" + Environment.ProcessId);

        internal static string ServerLog
        {
            get { var f = Path.Combine(folder, "magazine-server.log"); return File.Exists(f) ? File.ReadAllText(f) : string.Empty; }
        }

        internal static void Launch(bool fresh = true, bool network = true, params MessageBoxResult[] answers)
        {
            if (server == null)
            {
                var ui = SynchronizationContext.Current;
                // With no context set, the server's startup does not post continuations to the UI
                // context; the context is restored afterwards.
                SynchronizationContext.SetSynchronizationContext(null);
                Directory.CreateDirectory(folder);
                server = MagazineServer.Server.Start(0, folder);
                SynchronizationContext.SetSynchronizationContext(ui);
            }
            if (fresh) PhoneFolder.Fresh();
            // These queues are cleared even on a non-fresh launch, which otherwise keeps the
            // stored data.
            Phone.Messages.Clear();
            Phone.Reports.Clear();
            Phone.Answers.Clear();
            // This runs after `Fresh` has cleared the proxy, so the app's requests go to the
            // magazine server.
            Phone.SetProxy(server.Urls.First());
            Phone.Network = network;
            // Answers are dequeued in order by the app's message boxes.
            foreach (var a in answers) Phone.Answers.Enqueue(a);
            Phone.Start(typeof(QUAVERIA.Phone.Phone7Client.App));
        }

        /// <summary>Launches a fresh phone online, declining the update notice.</summary>
        internal static void Home() { Launch(true, true, MessageBoxResult.Cancel); }

        internal static string Text(string name) { return ((TextBlock)Phone.Find(name)).Text; }
        internal static List<object> Items(string list) { return ((ItemsControl)Phone.Find(list)).ItemsSource.Cast<object>().ToList(); }
    }
}
