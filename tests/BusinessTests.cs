/*
 * Exercises the business layer against the simulated phone runtime and an in-process LocalServer:
 * history lists, ad and reading logs, settings migration, XML loaders and XAML controls. Each test
 * wipes isolated storage with PhoneFolder.Fresh, then seeds settings or serves canned XML and
 * drains callbacks with Phone.RunUntilIdle. The assertions check the parsed models and the exact
 * request targets or posted bodies. The three history lists share one table of delegates, so the
 * same ordering, capping and removal rules are checked for each. The Entry and Item helpers build
 * the rows and item elements the code under test reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Assist.Event;
using Assist.IO;
using Assist.Net;
using PhoneStandIn;
using QUAVERIA.Phone.BLLib.Adapter;
using QUAVERIA.Phone.BLLib.Ctrl;
using QUAVERIA.Phone.BLLib.Data;
using QUAVERIA.Phone.BLLib.DataModel;
using Xunit;

namespace Tests
{
    public class BusinessTests
    {
        /// <summary>
        /// Builds a history row as five strings: id, name, issue, date and cover URL. Index 4 is
        /// the URL the removal test turns into a cached cover file name.
        /// </summary>
        static string[] Entry(int id) { return new[] { id.ToString(), "Mag" + id, "No" + id, "date", "http://img.example/" + id + ".png" }; }

        /// <summary>The three history lists: how to record one, where they keep the list, and where covers are cached.</summary>
        static readonly (Action<int> record, Func<int, int> remove, Func<List<string[]>> list, Action<List<string[]>> seed, string covers)[] Lists =
        {
            (id => new ReadLog().RecordOnce(id, "Mag" + id + " No" + id, "http://img.example/" + id + ".png"), id => new ReadLog().Remove(id),
                () => AppSettings.Get(AppSettings.Key_MagReadLog, new List<string[]>()), l => AppSettings.Set(AppSettings.Key_MagReadLog, l), "/Res/ReadLog"),
            (id => new MagCollect().RecordOnce(id, "Mag" + id + " No" + id, "http://img.example/" + id + ".png"), id => new MagCollect().Remove(id),
                () => new MagCollect().GetLogList(), l => AppSettings.Set(AppSettings.Key_MagCollect, l), "/Res/MagCollect"),
            (id => new MagDownloadList().RecordOnce(id, "Mag" + id + " No" + id, "http://img.example/" + id + ".png"), id => new MagDownloadList().Remove(id),
                () => new MagDownloadList().GetLogList(), l => AppSettings.Set("AppSettings_MagDownKey", l), "/Res/MagDown"),
        };

        [Fact]
        public void HistoryListsPutTheNewestFirstDropTheOlderEntryOfTheSameMagazineAndCapTheList()
        {
            foreach (var l in Lists)
            {
                PhoneFolder.Fresh();
                // Seeds 101 entries with ids 1 to 101, so id 101 is the last one.
                l.seed(Enumerable.Range(1, 101).Select(Entry).ToList());
                // Recording 200 puts it first while the count stays at 101, so the last entry,
                // 101, is pushed out. The list is therefore capped at 101 entries.
                l.record(200);
                var list = l.list();
                Assert.Equal(101, list.Count);
                Assert.Equal(new[] { "200", "Mag200", "No200" }, list[0].Take(3));
                Assert.DoesNotContain(list, e => e[0] == "101");
                // Recording 50 again moves it to the front, giving the order 50, 200, 1. Its older
                // row is removed, so 50 appears only once.
                l.record(50);
                list = l.list();
                Assert.Equal(new[] { "50", "200", "1" }, list.Take(3).Select(e => e[0]));
                Assert.Single(list, e => e[0] == "50");
            }
        }

        [Fact]
        public void RemoveReturnsTheIndexAndDeletesTheCachedCover()
        {
            foreach (var l in Lists)
            {
                PhoneFolder.Fresh();
                l.seed(new List<string[]> { Entry(1), Entry(2), Entry(3) });
                // Creates an empty file at the path derived from the list's covers folder and
                // entry 2's cover URL. Removal can then be seen to delete the cached cover.
                var cover = URL.UrlToMD5FileName(l.covers, Entry(2)[4]);
                var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
                // The directory must exist before CreateFile can place the cover file inside it.
                store.CreateDirectory(l.covers.Trim('/'));
                store.CreateFile(cover).Dispose();
                // Remove returns the zero-based position the entry held. Id 2 was second, so the
                // result is 1, and ids 1 and 3 remain.
                Assert.Equal(1, l.remove(2));
                Assert.False(store.FileExists(cover));
                Assert.Equal(new[] { "1", "3" }, l.list().Select(e => e[0]));
                // An id that is not in the list gives -1.
                Assert.Equal(-1, l.remove(9));
            }
        }

        [Fact]
        public void ReadLogShowsAsManyEntriesAsTheHistoryCountSetting()
        {
            PhoneFolder.Fresh();
            AppSettings.Set(AppSettings.Key_MagReadLog, Enumerable.Range(1, 5).Select(Entry).ToList());
            // The count setting is stored as a double. At 3.0 it limits the shown list to the
            // first three of the five entries.
            AppSettings.Set(AppSettings.Key_MagReadLogListCount, 3.0);
            var log = new ReadLog();
            iCompleteEventArgs done = null;
            log.OnCompleteEvent += (s, e) => done = e;
            // Despite the argument 100, only three models come back, with ids 1, 2 and 3.
            log.GetList(100);
            Phone.RunUntilIdle();
            Assert.NotNull(done);
            Assert.Equal(new[] { 1, 2, 3 }, log.ReadLogList.Select(m => m.MagID));
        }

        [Fact]
        public void AdLogAddsRepeatedShowTimesAndPostsTheShowAndHitBodies()
        {
            PhoneFolder.Fresh();
            var bodies = new List<string>();
            using var server = new LocalServer((target, body) => { lock (bodies) bodies.Add(target + " " + body); return LocalServer.Text("ok"); });
            var log = new ADlog(server.Url, 42);
            // Ad 5 is logged twice with 1 and ad 6 once with 3. The show body lists each as ad id,
            // the magazine id passed to UploadADShowInfo, the second LogStart argument and the
            // count: 5,101,1,2 and 6,101,3,1. The entries are separated by semicolons and the body
            // ends with :42, the id given to the constructor.
            log.LogStart(5, 1);
            log.LogStart(6, 3);
            log.LogStart(5, 1);
            log.UploadADShowInfo(101);
            // A click posts its own hit body: the ad id, the magazine id and the tag h1, again
            // followed by :42.
            log.SentClickAD(5, 101, "h1");
            Phone.RunUntilIdle();
            Assert.Contains("/vivalog/interface/log.jsp detail=wp_magadshow5,101,1,2;6,101,3,1;:42", bodies);
            Assert.Contains("/vivalog/interface/log.jsp detail=wp_magadhit5,101,h1:42", bodies);

            // Ads shown after an upload are kept for the next one.
            log.LogStart(7, 2);
            log.LogStart(8, 4);
            log.SaveStatus();
            Assert.Equal(2, RuntimeStatus.Get<Dictionary<string, int>>(RuntimeStatus.Key_ADLog, null).Count);
            log.UploadADShowInfo(101);
            Phone.RunUntilIdle();
            // The next upload sends only ads 7 and 8, once each, so the first batch's counts were
            // cleared when it was uploaded.
            Assert.Contains("/vivalog/interface/log.jsp detail=wp_magadshow7,101,2,1;8,101,4,1;:42", bodies);
        }

        [Fact]
        public void ReadingReportPostsTheMagazineAndEachArticlesSeconds()
        {
            PhoneFolder.Fresh();
            var bodies = new List<string>();
            using var server = new LocalServer((target, body) => { lock (bodies) bodies.Add(target + " " + body); return LocalServer.Text("ok"); });
            var report = new ReadingReport(server.Url, "?uid=7&sid=s1");
            // A is logged twice and B once, so the detail lists each article with its count in
            // first-seen order: A,2;B,1;. It follows the constructor's query without its leading ?
            // and the magazine id as vmagid.
            report.LogStart("A");
            report.LogStart("B");
            report.LogStart("A");
            report.UploadReadingReportInfo(101);
            Phone.RunUntilIdle();
            Assert.Equal(new[] { "/DataService/interface/andrd_userrecord.jsp uid=7&sid=s1&vmagid=101&detail=A,2;B,1;" }, bodies);
        }

        [Fact]
        public void VerCommanderConvertsTheFavouritesAndHistoryOf130AndStampsTheVersion()
        {
            PhoneFolder.Fresh();
            // Old values are single strings with one line per entry, the id before ¦ and the
            // remaining fields split by §. The read log's second line has neither separator and is
            // expected to be dropped.
            AppSettings.Set(AppSettings.Key_MagCollect, "101¦时尚先锋§1月刊§12年01月05日§http://img.example/101.png\n102¦财经§52期§11年12月30日§http://img.example/102.png");
            AppSettings.Set(AppSettings.Key_MagReadLog, "211¦财经周刊§第1期§12年01月06日§http://img.example/211.png\nbroken line");
            // CheckVer converts both strings into lists of string arrays and stores the given
            // version under Key_AppVersion.
            new VerCommander().CheckVer("1.5.0");
            var favourites = AppSettings.Get<List<string[]>>(AppSettings.Key_MagCollect, null);
            Assert.Equal(new[] { "101", "时尚先锋", "1月刊", "12年01月05日", "http://img.example/101.png" }, favourites[0]);
            Assert.Equal("102", favourites[1][0]);
            Assert.Equal(new[] { "211" }, AppSettings.Get<List<string[]>>(AppSettings.Key_MagReadLog, null).Select(e => e[0]));
            Assert.Equal("1.5.0", AppSettings.Get("Key_AppVersion", ""));
        }

        /// <summary>
        /// Builds one item element with vmagid, brand, caption, an empty cover, node name and date
        /// attributes. Any extra attribute text in more is inserted before the tag closes.
        /// </summary>
        static string Item(int id, string more = "") { return "<item vmagid=\"" + id + "\" brandname=\"B" + id + "\" caption=\"C" + id + "\" simg=\"\" nodename=\"N\" date=\"2012\" " + more + "/>"; }

        [Fact]
        public void GetIndexKeepsEightPicksTenNewAndTopMagazinesAndThreeBrandsPerChannel()
        {
            PhoneFolder.Fresh();
            // Each of the three lists is served the same twelve items. The loader is expected to
            // keep 8 refining items and 10 each of new and top magazines.
            var items = string.Concat(Enumerable.Range(1, 12).Select(i => Item(i)));
            // Channel 1 has four brands and channel 2 none. For four brands the expected summary
            // is the first three joined by 、 and followed by …, and with no brands it is empty.
            using var server = new LocalServer((target, body) => LocalServer.Text("<homepage><refining>" + items + "</refining><newmag>" + items + "</newmag><ranging>" + items +
                "</ranging><channellist><channel channelid=\"1\" caption=\"A\"><brandlist><brand caption=\"x\"/><brand caption=\"y\"/><brand caption=\"z\"/><brand caption=\"w\"/></brandlist></channel>" +
                "<channel channelid=\"2\" caption=\"B\"><brandlist/></channel></channellist></homepage>"));
            var index = new getIndex(server.Url, "?uid=1&sid=1");
            var reports = new List<bool>();
            index.OnCompleteEvent += (s, e) => reports.Add(e.Success);
            // Only a single completion report is expected, and it must be a success.
            index.loadData(false);
            Phone.RunUntilIdle();
            Assert.Equal(new[] { true }, reports);
            Assert.Equal(8, index.refiningList.Count);
            Assert.Equal(10, index.newmagList.Count);
            Assert.Equal(10, index.TopMagList.Count);
            Assert.Equal("x、y、z…", index.NodeList[0].Summary);
            Assert.Equal(string.Empty, index.NodeList[1].Summary);
        }

        [Fact]
        public void GetAdKeepsPositionsFiveSixAndThreeAndGivesEachHotSpotItsAd()
        {
            PhoneFolder.Fresh();
            string Ad(int id, int position, string items) { return "<ad><id>" + id + "</id><position>" + position + "</position><pagenumber>2</pagenumber><pic1>p</pic1><content/><items>" + items + "</items></ad>"; }
            string Spot(string id) { return "<item><itemid>" + id + "</itemid><itemtype>1</itemtype><itemcontent>c</itemcontent><itemicon/><itemwidth>1</itemwidth><itemheight>1</itemheight><itemx>0</itemx><itemy>0</itemy></item>"; }
            // The four ads have positions 5, 1, 6 and 3. Ad 2, with position 1, is left out of the
            // ad list, leaving 1, 3 and 4 in document order. Hot-spot items are still gathered
            // from every ad, ad 2 included, and each is tagged with its ad's id.
            using var server = new LocalServer((target, body) => LocalServer.Text("<wml><card><adlist>" + Ad(1, 5, Spot("a")) + Ad(2, 1, Spot("b")) + Ad(3, 6, "") + Ad(4, 3, Spot("c") + Spot("d")) + "</adlist></card></wml>"));
            var ads = new GetAD(server.Url, 101);
            bool ok = false;
            ads.OnCompleteEvent += (s, e) => ok = e.Success;
            ads.loadData(false);
            Phone.RunUntilIdle();
            Assert.True(ok);
            Assert.Equal(new[] { 1, 3, 4 }, ads.ad.Select(a => a.ADid));
            Assert.Equal(new[] { "a:1", "b:2", "c:4", "d:4" }, ads.aditem.Select(i => i.Itemid + ":" + i.ADid));
        }

        [Fact]
        public void VmagSkipsPlaceholderPagesBuildsTheImageUrlAndStripsUrlBlocks()
        {
            PhoneFolder.Fresh();
            // Image requests get a 920×1280 PNG. Every other request gets a magazine with one
            // article of three pictures, the second of which has a name made only of dashes.
            using var server = new LocalServer((target, body) => target.StartsWith("/img/") ? (200, AssistTests.Png(920, 1280)) : LocalServer.Text(
                "<Magazine><MagInfo><MagName>M</MagName><Summary>S</Summary></MagInfo><Index><item><Name>a</Name><Summary>s</Summary><PageNum>1</PageNum></item></Index><ArticleList>" +
                "<Article id=\"00000065-0000-0000-0000-000000000001\"><ArticelInfo><ArticleName>A</ArticleName></ArticelInfo><ArticlePicList>" +
                "<item><PicName>p1</PicName><PicURL>101\\a1p1.png</PicURL><PicDesc>call [Tel]123[/Tel] see [URL]http://x[/URL]!</PicDesc></item>" +
                "<item><PicName>---------------</PicName><PicURL>101\\a1p2.png</PicURL><PicDesc/></item>" +
                "<item><PicName>p3</PicName><PicURL>101\\a1p3.png</PicURL><PicDesc>three</PicDesc></item></ArticlePicList></Article></ArticleList></Magazine>"));
            var vmag = new VMAG(server.Url, "?uid=1&sid=1", server.Url + "/img/");
            bool ok = false;
            vmag.OnCompleteEvent += (s, e) => ok = e.Success;
            vmag.GetVMAGByID(101);
            Phone.RunUntilIdle();
            Assert.True(ok);
            // The dashed page is skipped, leaving two articles. The third picture becomes
            // Articles[1] with PageIndex 1, and its backslash path is joined to the image base
            // with a slash: /img/101/a1p3.png.
            Assert.Equal(2, vmag.VMagazine.Articles.Count);
            Assert.Equal(server.Url + "/img/101/a1p3.png", vmag.VMagazine.Articles[1].ArticlePicFullURL);
            Assert.Equal(1, vmag.VMagazine.Articles[1].PageIndex);
            // The Tel tags are removed but their digits are kept, while the URL block is removed
            // together with its contents. The result is "call 123 see !".
            Assert.Equal("call 123 see !", vmag.VMagazine.Articles[0].ArticleContent);
        }

        [Fact]
        public void MagazineListsRoundThePageCountUpAndAskWithARowOffset()
        {
            PhoneFolder.Fresh();
            using var server = new LocalServer((target, body) => LocalServer.Text(target.Contains("andrd_search")
                ? "<maglist count=\"45\">" + Item(1, "desc=\"d\" level=\"1\" articleid=\"\"") + "</maglist>"
                : "<wml><card><maglist magcount=\"45\">" + Item(1, "desc=\"d\" level=\"1\"") + "</maglist></card></wml>"));
            var maglist = new GetMaglist(server.Url, "?uid=1&sid=1");
            int pages = 0;
            maglist.OnCompleteEvent += (s, e) => pages = e.GetDicContent<int>("PageCount");
            // Load(11, 2, 20) asks for pageindex=40, a row offset of 2×20. The search for page 1
            // at size 20 asks for pageindex=20, with the keyword URL-encoded and its space sent as
            // +.
            maglist.Load(11, 2, 20);
            var search = new Search();
            int searchPages = 0;
            search.OnCompleteEvent += (s, e) => searchPages = e.GetDicContent<int>("PageCount");
            search.Load(server.Url, "?uid=1", 1, 20, "春 季", 2);
            Phone.RunUntilIdle();
            // 45 results at 20 per page round up to 3 pages for both loaders.
            Assert.Equal(3, pages);
            Assert.Equal(3, searchPages);
            Assert.Contains(server.Requests, r => r.Contains("brandid=11&pageindex=40&pagesize=20"));
            Assert.Contains(server.Requests, r => r.Contains("pageindex=20&pagesize=20&keyword=%E6%98%A5+%E5%AD%A3&type=2"));
            Assert.Single(maglist.MagModelList);

            bool success = true;
            maglist.OnCompleteEvent += (s, e) => success = e.Success;
            // A count of 0 is reported as a failure even though the XML itself is well formed.
            maglist.BindToList(false, "<wml><card><maglist magcount=\"0\"/></card></wml>");
            Assert.False(success);
        }

        [Fact]
        public void GetViewReportsAMissingMagazine()
        {
            PhoneFolder.Fresh();
            // result="1" on the card marks the magazine as missing. The failure then carries a
            // fixed message as StrContent.
            using var server = new LocalServer((target, body) => LocalServer.Text("<wml><card result=\"1\"/></wml>"));
            var view = new GetView(server.Url, "?uid=1");
            iCompleteEventArgs got = null;
            view.OnCompleteEvent += (s, e) => got = e;
            view.Get(999);
            Phone.RunUntilIdle();
            Assert.False(got.Success);
            Assert.Equal("杂志不存在或已经下线", got.StrContent);
        }

        [Fact]
        public void LoadersReportAReplyThatIsNotTheirXmlAsAFailure()
        {
            PhoneFolder.Fresh();
            // All four loaders receive the same HTML page. Each must report a failure without
            // ending the app, and the reports are sorted so the check does not depend on
            // completion order.
            using var server = new LocalServer((target, body) => LocalServer.Text("<html>busy</html>"));
            var reports = new List<string>();
            var login = new Login(server.Url, "1.5.0", "1.5.0");
            login.OnCompleteEvent += (s, e) => reports.Add("login " + e.Success);
            login.UserLogin();
            var index = new getIndex(server.Url, "?uid=1&sid=1");
            index.OnCompleteEvent += (s, e) => reports.Add("index " + e.Success);
            index.loadData(false);
            var view = new GetView(server.Url, "?uid=1");
            view.OnCompleteEvent += (s, e) => reports.Add("view " + e.Success);
            view.Get(101);
            var maglist = new GetMaglist(server.Url, "?uid=1&sid=1");
            maglist.OnCompleteEvent += (s, e) => reports.Add("maglist " + e.Success);
            maglist.Load(11, 0, 20);
            Phone.RunUntilIdle();
            Assert.Null(Phone.ExitReason);
            Assert.Equal(new[] { "index False", "login False", "maglist False", "view False" }, reports.OrderBy(r => r));
        }

        [Fact]
        public void HotMagsLoadsFromXamlAndFillsItsEightCells()
        {
            PhoneFolder.Fresh();
            var hot = new HotMags();
            // Nine magazines for eight cells, so cells hotMag1 to hotMag8 take the first eight in
            // order and the ninth is not shown.
            var list = new ObservableCollection<Magazine>(Enumerable.Range(1, 9).Select(i => new Magazine { MagID = i, MagName = "Name" + i, ISSN = "No" + i, MagCoverUrl = "" }));
            hot.Bind(list);
            Phone.RunUntilIdle();
            for (int i = 1; i <= 8; i++)
            {
                var cell = (HotMag)hot.FindName("hotMag" + i);
                Assert.Equal(i, cell.MagID);
                Assert.Equal("Name" + i, ((TextBlock)cell.FindName("txtMagName")).Text);
            }
            var taps = new List<int>();
            hot.OnTouchClickEvent += id => taps.Add(id);
            // Binding again after subscribing and then tapping cell 2 raises OnTouchClickEvent
            // once, with MagID 2.
            hot.Bind(list);
            Phone.RunUntilIdle();
            Phone.Tap(hot.FindName("hotMag2"));
            Assert.Equal(new[] { 2 }, taps);
            // MAGAD is only checked to load its XAML and expose the named ADTextContent element.
            Assert.NotNull(new MAGAD().FindName("ADTextContent"));
        }

        [Fact]
        public void ArticleTextSplitsALongLineIntoBlocksOf650Characters()
        {
            PhoneFolder.Fresh();
            var text = new ArticleText();
            var panel = (StackPanel)text.FindName("spBody");
            // The 5-character first line stays one block, and the 1400-character line splits into
            // 650, 650 and 100.
            text.Text = "short\n" + new string('x', 1400);
            Phone.RunUntilIdle();
            Assert.Equal(new[] { 5, 650, 650, 100 }, panel.Children.Cast<TextBlock>().Select(t => t.Text.Length));
            text.Text = "first";
            // Text set and then paused leaves the panel empty, and resume renders the pending
            // text.
            text.pause();
            Phone.RunUntilIdle();
            Assert.Empty(panel.Children);
            text.resume();
            Phone.RunUntilIdle();
            Assert.Equal("first", ((TextBlock)panel.Children[0]).Text);
        }
    }
}
