/*
 * Exercises the Assist helper library against a simulated phone runtime. Each test first empties
 * isolated storage with PhoneFolder.Fresh. It then serves replies from an in-process LocalServer,
 * whose handler maps a request target and body to a status code and bytes, and drains queued
 * callbacks with Phone.RunUntilIdle before asserting anything. Two shared helpers build minimal
 * PNG bytes and run one StringLoader to completion. The tests check the exact requests the server
 * saw as well as the results, covering caching and retries, image queues, persisted settings,
 * colour parsing, list loading, connectivity checks, timers and the GetData pipeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assist;
using Assist.CodeTemplate;
using Assist.Data;
using Assist.Event;
using Assist.IO;
using Assist.Model;
using Assist.Net;
using Assist.Ctrl;
using Microsoft.Phone.Shell;
using PhoneStandIn;
using Xunit;

namespace Tests
{
    public class AssistTests
    {
        /// <summary>A PNG header of the given pixel size, which is all the image classes read.</summary>
        internal static byte[] Png(int w, int h)
        {
            // 33 bytes hold the fixed 16-byte prefix and two 4-byte size fields at offsets 16 and
            // 20. The remaining bytes stay zero, since nothing past the sizes is read.
            var b = new byte[33];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(b, 0);
            // BitConverter returns the host's byte order, and reversing it puts the most
            // significant byte first on a little-endian host. Png(30, 10) therefore writes
            // 0,0,0,30 at offsets 16–19 and 0,0,0,10 at offsets 20–23.
            BitConverter.GetBytes(w).Reverse().ToArray().CopyTo(b, 16);
            BitConverter.GetBytes(h).Reverse().ToArray().CopyTo(b, 20);
            return b;
        }

        /// <summary>
        /// Runs one StringLoader load into the "Temp" cache folder and returns the event args it
        /// raised. The result is null if no completion event fired before the queue went idle. The
        /// ignore argument is passed straight through to Load.
        /// </summary>
        static iCompleteEventArgs LoadString(string url, bool localFirst, int retries, string ignore = null)
        {
            iCompleteEventArgs got = null;
            var loader = new StringLoader();
            loader.OnCompleteEvent += (s, e) => got = e;
            loader.Load(url, localFirst, retries, "Temp", ignore);
            // Load only queues work. The completion handler runs while pending callbacks are
            // drained here, so got is still null before this call.
            Phone.RunUntilIdle();
            return got;
        }

        [Fact]
        public void StringLoaderAnswersLocalFirstFromTheCacheWhoseNameIgnoresSid()
        {
            PhoneFolder.Fresh();
            using var server = new LocalServer((target, body) => LocalServer.Text("answer " + target));
            // The first load goes to the server. The second differs only in sid and is asked
            // local-first with sid ignored, so it is answered from the first load's cache. The
            // uid=2 load has no cached copy, so the server sees exactly two requests.
            var first = LoadString(server.Url + "/a.jsp?uid=1&sid=AAA", false, 3, "sid");
            var second = LoadString(server.Url + "/a.jsp?uid=1&sid=BBB", true, 3, "sid");
            var other = LoadString(server.Url + "/a.jsp?uid=2&sid=BBB", true, 3, "sid");
            Assert.True(first.Success);
            Assert.Equal("answer /a.jsp?uid=1&sid=AAA", first.StrContent);
            Assert.Equal(first.StrContent, second.StrContent);
            Assert.Equal("answer /a.jsp?uid=2&sid=BBB", other.StrContent);
            Assert.Equal(2, server.Requests.Count);
        }

        [Fact]
        public void AFailedDownloadIsRetriedThenFallsBackToTheCacheOrFails()
        {
            PhoneFolder.Fresh();
            int failures = 0;
            // failures is read and then decremented on each request, answering 500 while it was
            // positive. Setting it to 2 therefore fails exactly the first two requests, and the
            // third gets text.
            using var server = new LocalServer((target, body) => failures-- > 0 ? (500, new byte[0]) : LocalServer.Text("fresh " + target));
            failures = 2;
            var retried = LoadString(server.Url + "/cached", false, 3);
            Assert.True(retried.Success);
            // Two failures plus one success make three requests, which fits within the three
            // retries allowed.
            Assert.Equal(3, server.Requests.Count);

            failures = 100;
            server.Requests.Clear();
            // With every request failing, the load still succeeds with the text cached by the
            // earlier /cached load. The four requests are one attempt plus three retries, made
            // before the loader falls back to the cache.
            var fallback = LoadString(server.Url + "/cached", false, 3);
            Assert.True(fallback.Success);
            Assert.Equal("fresh /cached", fallback.StrContent);
            Assert.Equal(4, server.Requests.Count);

            // /never has never been cached, so once its attempts fail there is nothing to fall
            // back to. Failure is reported with null text.
            var failed = LoadString(server.Url + "/never", false, 1);
            Assert.False(failed.Success);
            Assert.Null(failed.StrContent);
        }

        [Fact]
        public void ImagesLoaderGivesEachImageItsIndexInTaskOrderAndStopDropsTheQueue()
        {
            PhoneFolder.Fresh();
            // The PNG width comes from the path, taking the text after the 5-character "/img/"
            // prefix. /img/30 is answered with an image 30 pixels wide and 10 high.
            using var server = new LocalServer((target, body) => (200, Png(int.Parse(target.Substring(5)), 10)));
            var loader = new ImagesLoader();
            var indexes = new List<int>();
            iCompleteEventArgs done = null;
            loader.OnOneCompleteEvent += (ok, sender, index, image) => indexes.Add(index);
            loader.OnCompleteEvent += (s, e) => done = e;
            // The second AddUrlTask argument decides the reported index. "Index" is expected to
            // yield the task's queue position (0, then 1), while "7" is reported as given.
            loader.AddUrlTask(server.Url + "/img/30", "Index");
            loader.AddUrlTask(server.Url + "/img/10", "Index");
            loader.AddUrlTask(server.Url + "/img/20", "7");
            loader.BeginLoad("/Temp");
            Phone.RunUntilIdle();
            Assert.Equal(new[] { 0, 1, 7 }, indexes);
            Assert.True(done.Success);
            // ObjContent holds the ImageModel list in task order. Widths 30, 10 and 20 therefore
            // follow the order the tasks were added.
            Assert.Equal(new[] { 30, 10, 20 }, ((List<ImageModel>)done.ObjContent).Select(m => m.Image.PixelWidth));

            indexes.Clear();
            done = null;
            loader.AddUrlTask(server.Url + "/img/40", "Index");
            loader.AddUrlTask(server.Url + "/img/50", "Index");
            loader.BeginLoad("/Temp");
            // Stop is called right after BeginLoad, before the queue is drained. The assertions
            // require that neither per-image nor completion events are raised afterwards.
            loader.Stop();
            Phone.RunUntilIdle();
            Assert.Empty(indexes);
            Assert.Null(done);
        }

        [Fact]
        public void AppSettingsKeepEachTypeAcrossARestartAndGiveTheDefaultForMissingOrOtherTypes()
        {
            PhoneFolder.Fresh();
            AppSettings.Set(AppSettings.Key_MagReadLog, new List<string[]> { new[] { "1", "name" } });
            AppSettings.Set("dict", new Dictionary<string, int> { { "a", 3 } });
            AppSettings.Set("text", "t");
            AppSettings.Set(AppSettings.Key_MagReadLogListCount, 12.0);
            AppSettings.Save();
            // Phone.Boot simulates a restart, so every value read below must come back from what
            // Save wrote rather than from memory.
            Phone.Boot();
            Assert.Equal("name", AppSettings.Get<List<string[]>>(AppSettings.Key_MagReadLog, null)[0][1]);
            Assert.Equal(3, AppSettings.Get<Dictionary<string, int>>("dict", null)["a"]);
            Assert.Equal("t", AppSettings.Get("text", "default"));
            Assert.Equal(12.0, AppSettings.Get(AppSettings.Key_MagReadLogListCount, 50.0));
            // A missing key gives the supplied default. So does a stored value of another type:
            // "text" holds a string, so asking for an int yields 7.
            Assert.Equal(50.0, AppSettings.Get("missing", 50.0));
            Assert.Equal(7, AppSettings.Get("text", 7));
        }

        [Fact]
        public void RuntimeStatusKeepsSavedValuesForTheNextRunAndClearAllEmptiesIt()
        {
            PhoneFolder.Fresh();
            RuntimeStatus.Set(RuntimeStatus.Key_ADLog, new Dictionary<string, int> { { "5,1", 4 } });
            RuntimeStatus.Set(RuntimeStatus.Key_UID, 42);
            RuntimeStatus.Set(RuntimeStatus.Key_IsBufferMag, true);
            RuntimeStatus.Set(RuntimeStatus.Key_Query_Arr + "QueryText", "abc");
            RuntimeStatus.Save();
            // This value is set after Save, so the restart below shows that unsaved values do not
            // carry over.
            RuntimeStatus.Set("unsaved", 1);
            // A new PhoneApplicationService begins the next run, which reloads only the state
            // written by the last Save.
            new PhoneApplicationService();
            Assert.Equal(4, RuntimeStatus.Get<Dictionary<string, int>>(RuntimeStatus.Key_ADLog, null)["5,1"]);
            Assert.Equal(42, RuntimeStatus.Get(RuntimeStatus.Key_UID, 1));
            Assert.True(RuntimeStatus.Get(RuntimeStatus.Key_IsBufferMag, false));
            Assert.False(RuntimeStatus.ContainsKey("unsaved"));
            // This key was stored as a string, so reading it as an int falls back to the default
            // 1.
            Assert.Equal(1, RuntimeStatus.Get(RuntimeStatus.Key_Query_Arr + "QueryText", 1));
            // Every key beginning with the Key_Query_Arr prefix is removed, including the one set
            // with the "QueryText" suffix.
            RuntimeStatus.RemoveByStartsWith(RuntimeStatus.Key_Query_Arr);
            Assert.False(RuntimeStatus.ContainsKey(RuntimeStatus.Key_Query_Arr + "QueryText"));
            // ClearAll only lasts once the following Save writes the empty state. The next run
            // then finds no UID.
            RuntimeStatus.ClearAll();
            RuntimeStatus.Save();
            new PhoneApplicationService();
            Assert.False(RuntimeStatus.ContainsKey(RuntimeStatus.Key_UID));
        }

        [Fact]
        public void ColoursParseWithOrWithoutHashAndAlpha()
        {
            // Eight hex digits carry the alpha first (80 here) and six digits get full alpha FF.
            // The leading # is optional in both forms.
            Assert.Equal("#80102030", Common.GetColorByString("80102030").ToString());
            Assert.Equal("#FF102030", Common.GetColorByString("#102030").ToString());
            Assert.Equal("#80102030", Common.GetColorByString("#80102030").ToString());
        }

        /// <summary>
        /// Minimal DataListBase subclass that records the text handed to BindToList and then raises
        /// the completion event with the same flag and text. The tests can then see what the base
        /// class loaded. Its constructor passes the root, a page path, a query string and "sid" to
        /// the base.
        /// </summary>
        class Probe : DataListBase
        {
            public string Bound;
            public Probe(string root) : base(root, "/list.jsp", "?p=1", "sid") { }
            public override void BindToList(bool IsSuccess, string BindList)
            {
                Bound = BindList;
                Event_OnCompleteEvent(IsSuccess, BindList);
            }
        }

        [Fact]
        public void DataListBaseHandsTheTextToBindToListAndReportsAFailedLoad()
        {
            PhoneFolder.Fresh();
            // Only the exact target /list.jsp?p=1 gets the list. The broken probe's root adds
            // /missing to its path, so its request gets a 404.
            using var server = new LocalServer((target, body) => target == "/list.jsp?p=1" ? LocalServer.Text("<list/>") : (404, new byte[0]));
            var ok = new Probe(server.Url);
            iCompleteEventArgs okArgs = null;
            ok.OnCompleteEvent += (s, e) => okArgs = e;
            ok.Load(false, null);
            Phone.RunUntilIdle();
            Assert.Equal("<list/>", ok.Bound);
            Assert.True(okArgs.Success);

            var broken = new Probe(server.Url + "/missing");
            iCompleteEventArgs failed = null;
            broken.OnCompleteEvent += (s, e) => failed = e;
            broken.Load(false, null);
            Phone.RunUntilIdle();
            // On failure Bound stays null and the event reports Success false.
            Assert.Null(broken.Bound);
            Assert.False(failed.Success);
        }

        [Fact]
        public void NetInfoRetriesThreeTimesThenReportsFalse()
        {
            PhoneFolder.Fresh();
            bool up = false;
            using var server = new LocalServer((target, body) => up ? LocalServer.Text("<html/>") : (503, new byte[0]));
            // Every request is routed through the local server as a proxy, so it records the
            // absolute URL the checker asks for. The assertion below checks the start of that URL.
            Phone.SetProxy(server.Url);
            var results = new List<bool>();
            var net = new NetInfo();
            net.OnCompleteEvent += status => results.Add(status);
            net.CheckNetWork();
            Phone.RunUntilIdle();
            Assert.Equal(new[] { false }, results);
            // One attempt plus three retries give four 503 replies, and only after them is a
            // single false reported.
            Assert.Equal(4, server.Requests.Count);
            Assert.All(server.Requests, r => Assert.StartsWith("http://www.bing.com", r));
            // Once the server answers, a second check reports true, appended after the earlier
            // false.
            up = true;
            net.CheckNetWork();
            Phone.RunUntilIdle();
            Assert.Equal(new[] { false, true }, results);
        }

        [Fact]
        public void UIHelperRunsTheActionOnceAfterTheDelay()
        {
            PhoneFolder.Fresh();
            int runs = 0;
            var started = DateTime.UtcNow;
            UIHelper.SetTimeout(300, () => runs++);
            // RunUntilIdle starts the queued timer, and Wait gives the 300 ms delay a 400 ms
            // window to fire. runs being exactly 1 shows it fires once rather than repeatedly.
            Phone.RunUntilIdle();
            Phone.Wait(400);
            Assert.Equal(1, runs);
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(300));
        }

        [Fact]
        public void GetDataKeepsFifteenItemsAndSwapsInTheDownloadedImages()
        {
            PhoneFolder.Fresh();
            // server is declared before it is assigned so that the handler lambda can read
            // server.Url when it builds item image URLs.
            LocalServer server = null;
            // Routes by target. /img2/ paths get 32-pixel images and other /img paths get 64-pixel
            // ones. A uid=3 query gets an HTML page, and every other request gets a DataModule
            // list of 16 items (1 for uid=2), each pointing at its image URL.
            server = new LocalServer((target, body) => target.StartsWith("/img") ? (200, Png(target.StartsWith("/img2/") ? 32 : 64, 64)) : target.EndsWith("uid=3") ? LocalServer.Text("<html>busy</html>") : LocalServer.Text(
                "<wml><card><DataModule>" + string.Concat(Enumerable.Range(1, target.EndsWith("uid=2") ? 1 : 16).Select(i => "<item ID=\"" + i + "\" Url=\"" + server.Url + (target.EndsWith("uid=2") ? "/img2/" : "/img/") + i + "\"/>")) + "</DataModule></card></wml>"));
            using (server)
            {
                var data = new GetData(server.Url);
                var got = new List<iCompleteEventArgs>();
                data.OnCompleteEvent += (s, e) => got.Add(e);
                data.Load("uid=1");
                Phone.RunUntilIdle();
                Assert.True(got.Single().Success);
                // 16 items are served but 15 are kept, the last with ID 15. Every image has been
                // swapped for the downloaded 64-pixel one.
                Assert.Equal(15, data.Data_DataModule.Count);
                Assert.Equal(15, data.Data_DataModule.Last().ID);
                Assert.All(data.Data_DataModule, d => Assert.Equal(64, d.Image.PixelWidth));
                Assert.Contains("/DataService/interface/andrd_getArticleList.jsp?uid=1", server.Requests);

                // A second load while the first batch's images are still coming keeps only its own.
                data.OnCompleteEvent += (s, e) => { if (got.Count == 2) data.Load("uid=2"); };
                // The extra handler fires on the second completion and immediately starts a uid=2
                // load. The single 32-pixel result shows that uid=1 images still arriving do not
                // enter the new list, and ExitReason staying null shows the app kept running.
                data.Load("uid=1");
                Phone.RunUntilIdle();
                Assert.Null(Phone.ExitReason);
                Assert.Equal(32, data.Data_DataModule.Single().Image.PixelWidth);

                // A reply that is not the expected XML is reported as a failure.
                data.Load("uid=3");
                Phone.RunUntilIdle();
                Assert.Null(Phone.ExitReason);
                // The HTML reply reaches the handlers as a failed completion, the last event
                // recorded.
                Assert.False(got.Last().Success);
            }
        }
    }
}
