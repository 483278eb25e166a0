/*
 * Drives the app's pages through the Phone helper and the statically imported AppRun members
 * (Launch, Home, Items, Text, ServerLog), then checks what they leave behind: named elements and
 * list items on the current page, message-box texts, the reports made when the app hands off to
 * another phone task, the server log, settings and isolated-storage files. Most tests begin with
 * Home() and then move by taps, swipes, list selections, Open with a page URI, and Back. Message
 * boxes are answered from Phone.Answers, so an answer must be queued before the tap or Back that
 * raises the box. Wherever a tap leads to a report, the test calls Phone.Activate before it uses
 * the app again.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Assist.IO;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneStandIn;
using QUAVERIA.Phone.BLLib.Ctrl;
using QUAVERIA.Phone.BLLib.Data;
using QUAVERIA.Phone.BLLib.DataModel;
using QUAVERIA.Phone.Phone7Client;
using Xunit;
using static Tests.AppRun;

namespace Tests
{
    /// <summary>The app's screens, driven as the phone starts it, against the magazine server stand-in.</summary>
    public class AppTests
    {
        /// <summary>
        /// Casts every item of the named list to Magazine, so a list holding any other item type
        /// throws InvalidCastException; the IDs keep the list's order.
        /// </summary>
        static IEnumerable<int> Ids(string list) { return Items(list).Cast<Magazine>().Select(m => m.MagID); }
        /// <summary>
        /// The text of the ArticleText element named articleTextContent on the page now shown.
        /// </summary>
        static string Article { get { return ((ArticleText)Phone.Find("articleTextContent")).Text; } }
        /// <summary>
        /// The first descendant of the current page that is a T and passes match; First throws when
        /// none does, which fails the test.
        /// </summary>
        static T Element<T>(System.Func<T, bool> match) where T : class
        {
            return Descendants(Phone.Page).OfType<T>().First(match);
        }
        /// <summary>
        /// Depth-first pre-order walk of the visual tree: each child is yielded before its own
        /// children and before its next sibling, and e itself is never yielded. For a Grid holding
        /// a StackPanel (with a Button inside) and a TextBlock, the walk gives StackPanel, Button,
        /// TextBlock.
        /// </summary>
        static IEnumerable<UIElement> Descendants(UIElement e)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(e); i++)
            {
                var c = (UIElement)VisualTreeHelper.GetChild(e, i);
                yield return c;
                foreach (var d in Descendants(c)) yield return d;
            }
        }
        /// <summary>
        /// Taps the first element whose Tag is an ADItem with the given Itemid, which is how the ad
        /// hot spots on an ad page are reached.
        /// </summary>
        static void HotSpot(string id) { Phone.Tap(Element<FrameworkElement>(e => e.Tag is ADItem && ((ADItem)e.Tag).Itemid == id)); }

        [Fact]
        public void LaunchSignsInOffersTheUpdateFillsHomeAndAsksBeforeLeaving()
        {
            Launch(true, true, MessageBoxResult.OK);
            // The first message box names version 1.6.0, and the only report so far is the
            // marketplace hand-off.
            Assert.Contains("1.6.0", Phone.Messages[0]);
            Assert.Equal(new[] { "marketplace: 0f1e2d3c-magazine-reader" }, Phone.Reports);
            Phone.Activate();
            string uid = AppSettings.Get("UserID", "0"), sid = AppSettings.Get("SessionID", "0");
            Assert.NotEqual("0", uid);
            // The query appended to server calls carries the stored user and session IDs, the
            // client version 1.5.0 and platform=wp, in that order.
            Assert.Equal("?uid=" + uid + "&sid=" + sid + "&clientversion=1.5.0&platform=wp", App.UrlParameter);
            // The eight hot-magazine slots hotMag1 to hotMag8 hold these magazine IDs, in this
            // order.
            Assert.Equal(new[] { 101, 102, 121, 131, 211, 212, 221, 311 }, Enumerable.Range(1, 8).Select(i => ((HotMag)Phone.Find("hotMag" + i)).MagID));
            Assert.Equal(10, Items("lstNewMag").Count);
            Assert.Equal(211, Ids("lstTopMag").First());
            Assert.Equal(15, Items("lstArticleRead").Count);
            Assert.True(Phone.Page.ApplicationBar.IsVisible);

            // Cancel answers the exit question, so this first Back leaves ExitReason null; the
            // second Back then ends the app with reason "closed".
            Phone.Answers.Enqueue(MessageBoxResult.Cancel);
            Phone.Back();
            Assert.Contains("确定要退出吗?", Phone.Messages);
            Assert.Null(Phone.ExitReason);
            Phone.Back();
            Assert.Equal("closed", Phone.ExitReason);

            // Launching again keeps the stored UserID but stores a different SessionID.
            Launch(false, true, MessageBoxResult.Cancel);
            Assert.Equal(uid, AppSettings.Get("UserID", "0"));
            Assert.NotEqual(sid, AppSettings.Get("SessionID", "0"));
        }

        [Fact]
        public void AnOfflineStartOpensFromTheCacheForASavedUserAndEndsForANewOne()
        {
            // With no network and nothing saved, the app shows the first-use offline message and
            // ends with a reason containing "Network No Connection".
            Launch(true, false);
            Assert.Contains("首次使用不能使用离线模式", Phone.Messages[0]);
            Assert.Contains("Network No Connection", Phone.ExitReason);

            // Home() leaves saved state behind; after Close, an offline launch with OK queued
            // answers the offline-start question and opens the home lists from what was saved.
            Home();
            Phone.Close();
            Launch(false, false, MessageBoxResult.OK);
            Assert.Equal("是否使用离线模式启动", Phone.Messages[0]);
            Assert.Null(Phone.ExitReason);
            Assert.Equal(10, Items("lstNewMag").Count);
            Assert.Equal(15, Items("lstArticleRead").Count);
            Assert.Equal(101, ((HotMag)Phone.Find("hotMag1")).MagID);

            // A magazine never opened before fails to load: one message, one step back.
            Phone.Tap("hotMag1");
            Assert.Single(Phone.Messages, "获取杂志失败，请检查网络");
            Assert.IsType<MainPage>(Phone.Page);
        }

        [Fact]
        public void ChannelsLeadToBrandsToABrandsMagazinesToTheMagazinePage()
        {
            Home();
            Phone.Tap("杂志分类");
            Assert.Equal(3, Items("lstNode").Count);
            // Index 2 of the channel list opens that channel's brands; the same lstBrand name then
            // holds a brand's magazines, where index 1 is magazine 312.
            Phone.Select("lstNode", 2);
            Assert.Equal("旅游户外", Text("PageTitle"));
            Assert.Equal(new[] { "旅行家", "户外探索" }, Items("lstBrand").Cast<BrandModel>().Select(b => b.BrandName));
            Phone.Select("lstBrand", 0);
            Assert.Equal("旅行家", Text("PageTitle"));
            Assert.Equal(new[] { 311, 312, 313 }, Ids("lstBrand"));
            Phone.Select("lstBrand", 1);
            Assert.IsType<Reader>(Phone.Page);
            Assert.Equal("旅行家", Text("lblMagBread"));
            Assert.Equal("2011年12月刊", Text("lblMagISSN"));
        }

        [Fact]
        public void TheMagazinePageShowsItsDetailsContentsAndRelatedAndBuffersTheWholeMagazine()
        {
            Home();
            // Open navigates straight to a page URI; MagID in the query selects the magazine.
            Phone.Open("/Reader.xaml?MagID=101");
            Assert.Equal("杂志大小: 12MB", Text("lblSize"));
            Assert.Equal(300, ((BitmapImage)((Image)Phone.Find("MagCoverImg")).Source).PixelWidth);
            Assert.Equal(new[] { "封面故事", "美容专题", "购物指南" }, Items("MagIndex").Cast<IndexModel>().Select(i => i.Name));
            Assert.Equal(new[] { 102, 121 }, Ids("lstRelative"));

            Phone.Tap("收藏");
            Assert.Contains("时尚先锋 2012年1月刊 已添加到收藏夹", Phone.Messages);
            Assert.True(new QUAVERIA.Phone.BLLib.Data.MagCollect().IsCollected(101));

            // With the network off, tapping 缓存 disables the first app-bar button; Back leaves the
            // Reader page shown, enables the button again and leaves 101 unrecorded as downloaded.
            var buffer = (ApplicationBarIconButton)Phone.Page.ApplicationBar.Buttons[0];
            Phone.Network = false;
            Phone.Tap("缓存");
            Assert.False(buffer.IsEnabled);
            Phone.Back();
            Assert.IsType<Reader>(Phone.Page);
            Assert.True(buffer.IsEnabled);
            Assert.False(new MagDownloadList().IsDownload(101));
            Phone.Network = true;

            Phone.Tap("缓存");
            Assert.True(new MagDownloadList().IsDownload(101));
            // A separate VMAG fetch of 101 lists the articles; RunUntilIdle lets its asynchronous
            // work finish before they are counted. Each article's picture must then exist under
            // the file name UrlToMD5FileName gives for the "/Mag/101" folder and the picture URL.
            var vmag = new VMAG(App.InterfaceUrlRoot, App.UrlParameter, App.ArticleImageUrlRoot);
            vmag.GetVMAGByID(101);
            Phone.RunUntilIdle();
            Assert.Equal(5, vmag.VMagazine.Articles.Count);
            Assert.All(vmag.VMagazine.Articles, a => Assert.True(IsolatedStorageFile.GetUserStoreForApplication().FileExists(Assist.Net.URL.UrlToMD5FileName("/Mag/101", a.ArticlePicFullURL))));
            Assert.True(((ApplicationBarIconButton)Phone.Page.ApplicationBar.Buttons[1]).IsEnabled);

            // Index 2 of the contents opens that article; after Back, index 1 of the related list
            // opens 美丽佳人's Reader page.
            Phone.Select("MagIndex", 2);
            Assert.Equal("本季值得入手的十件单品。", Article);
            Phone.Back();
            Phone.Select("lstRelative", 1);
            Assert.Equal("美丽佳人", Text("lblMagBread"));
        }

        [Fact]
        public void ReadingTurnsPagesBySwipeWritesTheHistoryAndSendsTheReadingAndAdLogs()
        {
            Home();
            Phone.Open("/Reader.xaml?MagID=101");
            Phone.Tap("MagCoverImg");
            Assert.IsType<ReadArticleOnline>(Phone.Page);
            Assert.Equal("春天来了，今年的流行色是薄荷绿与珊瑚红。", Article);
            Assert.Equal(920, ((BitmapImage)((Image)Phone.Find("imgArticleImage")).Source).PixelWidth);
            // The first left swipe from the first article shows the ad page, whose image element
            // is named "1"; the second reaches the next article, and two right swipes return to
            // the first.
            Phone.Swipe("stpContent", "left");
            Assert.Equal(Visibility.Visible, ((Grid)Phone.Find("ADBox")).Visibility);
            Assert.Equal("http://images.magazine.example/ad/1.png", ((BitmapImage)((Image)Phone.Find("1")).Source).UriSource.ToString());
            Phone.Swipe("stpContent", "left");
            Assert.Equal("订阅热线4001234567，详情见网站。", Article);
            Phone.Swipe("stpContent", "right");
            Phone.Swipe("stpContent", "right");
            Assert.Equal("春天来了，今年的流行色是薄荷绿与珊瑚红。", Article);
            // Reading 101 puts it first in the stored read log; each entry is a string array whose
            // first field is the magazine ID.
            Assert.Equal("101", AppSettings.Get<List<string[]>>(AppSettings.Key_MagReadLog, null)[0][0]);

            Phone.Back();
            Assert.IsType<Reader>(Phone.Page);
            // Leaving the reader sends the reading log for vmagid 101, with a number after the
            // detail value, and the ad-show log carrying the user ID.
            Assert.Matches("&platform=wp&vmagid=101&detail=00000065-0000-0000-0000-000000000001,\\d+;\n", ServerLog);
            Assert.Matches("detail=wp_magadshow1,101,0,\\d+;:" + App.uid, ServerLog);

            // Opened at an article that has an ad ahead of it, the next page is the one after it.
            Phone.Open("/ReadArticleOnline.xaml?MagID=101&PageIndex=1");
            Assert.Equal("订阅热线4001234567，详情见网站。", Article);
            Phone.Swipe("stpContent", "left");
            Assert.NotNull(Phone.Find("3"));
        }

        [Fact]
        public void AdHotSpotsOpenAMagazinePageAWebPageACallAVideoAudioAndAnInAppPage()
        {
            Home();
            Phone.Open("/ReadArticleOnline.xaml?MagID=101&PageIndex=0");
            Phone.Swipe("stpContent", "left");
            HotSpot("h3");
            Assert.Equal("call: 4009876543", Phone.Reports.Last());
            Phone.Activate();
            HotSpot("h2");
            Assert.Equal("web: http://ads.magazine.example/spring", Phone.Reports.Last());
            Phone.Activate();
            Assert.Contains("detail=wp_magadhit1,101,h2:" + App.uid, ServerLog);
            HotSpot("h1");
            Assert.Equal("/ReadArticleOnline.xaml?MagID=211&PageIndex=1", PhoneApplicationFrameSource());
            Assert.Equal("股市与楼市的新变化。", Article);
            Phone.Back();
            // Back from 211's article lands on the ad page again, so two left swipes reach the ad
            // holding h6; Back from myWeb returns to that ad page.
            Phone.Swipe("stpContent", "left");
            Phone.Swipe("stpContent", "left");
            HotSpot("h6");
            Assert.Equal("http://ads.magazine.example/inner?from=ad&id=6", ((WebBrowser)Phone.Find("myWeb")).Source.ToString());
            Phone.Back();
            Assert.Equal(Visibility.Visible, ((Grid)Phone.Find("ADBox")).Visibility);
            Assert.NotNull(Phone.Find("3"));
            foreach (var i in Enumerable.Range(0, 3)) Phone.Swipe("stpContent", "left");
            HotSpot("h4");
            Assert.Equal("video: http://media.magazine.example/spring.mp4", Phone.Reports.Last());
            Phone.Activate();
            HotSpot("h5");
            Assert.Equal("audio: http://media.magazine.example/spring.mp3", Phone.Reports.Last());

            // Back from the in-app page with the ads out of reach, the saved page still shows.
            foreach (var i in Enumerable.Range(0, 3)) Phone.Swipe("stpContent", "right");
            HotSpot("h6");
            // Deleting the cached ad list file and turning the network off leaves the ad list
            // unreachable when the page is shown again.
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(Assist.Net.URL.UrlToMD5FileName("Temp", App.InterfaceUrlRoot + "/DataService/interface/ad/getadlist.jsp?platform=5&type=0&vmagid=101"));
            Phone.Network = false;
            Phone.Back();
            Assert.Equal("本季值得入手的十件单品。", Article);
        }

        static string PhoneApplicationFrameSource() { return ((PhoneApplicationFrame)Phone.App.RootVisual).CurrentSource.OriginalString; }

        [Fact]
        public void ReadingHistoryListsTheReadMagazinesUpToTheSetCount()
        {
            Home();
            // Seeds twelve history entries (IDs 401 to 412); reading 211 then adds it, so the list
            // has more than ten before the count is set.
            AppSettings.Set(AppSettings.Key_MagReadLog, Enumerable.Range(1, 12).Select(i => new[] { (400 + i).ToString(), "M" + i, "N", "d", "" }).ToList());
            Phone.Open("/ReadArticleOnline.xaml?MagID=211");
            Phone.Back();
            Phone.Open("/Config/SetReadLogCount.xaml");
            // Setting the slider to 10 limits the history page to ten magazines, with 211 first as
            // the latest read.
            Phone.Type("sliderLogCount", "10");
            Assert.Equal("设置当前杂志阅读历史数显示为10本", Text("txtblockLogCount"));
            Phone.Back();
            Phone.Tap("最近阅读");
            Assert.Equal(10, Items("lstMagRead").Count);
            Assert.Equal(211, Ids("lstMagRead").First());
            Assert.Contains("| 财经周刊 | 第1期 |", Phone.Screen());
        }

        [Fact]
        public void FavouritesListTheAddedMagazinesByName()
        {
            Home();
            Phone.Open("/Reader.xaml?MagID=211");
            Phone.Tap("收藏");
            Phone.Back();
            Phone.Tap("杂志收藏");
            Assert.Equal(new[] { 211 }, Ids("lstMagCollect"));
            Assert.Contains("| 财经周刊 | 第1期 |", Phone.Screen());
            // An item shown by its default ToString would print the type name, so its absence
            // shows the item was not displayed that way.
            Assert.DoesNotContain("DataModel.Magazine", Phone.Screen());
            Phone.Select("lstMagCollect", 0);
            Assert.Equal("第1期", Text("lblMagISSN"));
        }

        [Fact]
        public void DownloadsListTheBufferedMagazineAndDeleteIt()
        {
            Home();
            Phone.Open("/Reader.xaml?MagID=211");
            Phone.Tap("缓存");
            Phone.Back();
            Phone.Open("/DownloadMagList.xaml");
            Assert.Equal(new[] { 211 }, Ids("lstMagCollect"));
            Assert.Equal(Visibility.Collapsed, ((TextBlock)Phone.Find("txbListTips")).Visibility);
            // Taps the first MenuItem on the page, which removes the only buffered magazine: the
            // list empties, the tip appears, and no files remain under Mag/211.
            Phone.Tap(Element<MenuItem>(m => true));
            Assert.Empty(Items("lstMagCollect"));
            Assert.Equal(Visibility.Visible, ((TextBlock)Phone.Find("txbListTips")).Visibility);
            Assert.False(new MagDownloadList().IsDownload(211));
            Assert.Empty(IsolatedStorageFile.GetUserStoreForApplication().GetFileNames("Mag/211/*"));
        }

        [Fact]
        public void SearchListsTagsFindsMagazinesAndArticlesPagesAndTellsWhenNothingIsFound()
        {
            Home();
            Phone.Open("/Search.xaml");
            Assert.Equal(new object[] { "时尚", "财经", "旅行", "美食", "户外" }, Items("lstSearchList"));
            Phone.Type("txtSearchKey", "春季");
            // Key code 13 (Enter) in the search box runs the magazine search.
            Phone.Key("txtSearchKey", 13);
            Assert.Equal(new[] { 101 }, Ids("lstSearchList"));
            Assert.Equal(Visibility.Collapsed, ((TextBlock)Phone.Find("ListTips")).Visibility);

            Phone.Type("txtSearchKey", "本期");
            Phone.Tap("搜文章");
            // The article search for 本期 gives 32 hits: 20 on the first page and 12 on the second,
            // after which 下一页 is disabled.
            Assert.Equal(20, Items("lstSearchList").Count);
            Assert.True(((ApplicationBarIconButton)Phone.Find("下一页")).IsEnabled);
            Phone.Tap("下一页");
            Assert.Equal(12, Items("lstSearchList").Count);
            Assert.False(((ApplicationBarIconButton)Phone.Find("下一页")).IsEnabled);
            Phone.Select("lstSearchList", 0);
            Assert.IsType<ReadArticleOnline>(Phone.Page);
            Phone.Back();

            Phone.Type("txtSearchKey", "没有这本");
            Phone.Key("txtSearchKey", 13);
            Assert.Equal("没有搜索到相关杂志", Text("ListTips"));
            Assert.Equal(Visibility.Visible, ((TextBlock)Phone.Find("ListTips")).Visibility);
            // Back after a search with no results stays on the Search page and clears the search
            // box.
            Phone.Back();
            Assert.Equal(string.Empty, ((TextBox)Phone.Find("txtSearchKey")).Text);
            Assert.IsType<QUAVERIA.Phone.Phone7Client.Search>(Phone.Page);
        }

        [Fact]
        public void SettingsChooseTheReaderColoursAndSizeDeferCleaningRateAndResetWipesAndExits()
        {
            Home();
            Phone.Tap("系统设置");
            Assert.IsType<Config_Intro>(Phone.Page);
            // Colour choice 1 and font-size choice 6 give the reader a white title background,
            // black text and a font size of 28.
            Phone.Tap("rbtnColor1");
            Phone.Tap("rbtnFontSize6");
            Phone.Open("/ReadArticleOnline.xaml?MagID=211");
            Assert.Equal("#FFFFFFFF", ((StackPanel)Phone.Find("TitlePanel")).Background.ToString());
            Assert.Equal("#FF000000", ((ArticleText)Phone.Find("articleTextContent")).Foreground.ToString());
            Assert.Equal(28, ((ArticleText)Phone.Find("articleTextContent")).FontSize);
            Phone.Back();

            Phone.Open("/Config.xaml");
            // Colour choice 2 on the Config page stores #000000 as the reader background.
            Phone.Tap("rbtnColor2");
            Assert.Equal("#000000", QUAVERIA.Phone.BLLib.Config.Theme.ReaderBackgroundColor);
            Phone.Back();

            Phone.Tap("清空缓存");
            Assert.Contains("为方便用户离线阅读杂志", Phone.Messages.Last());
            Phone.Tap("txbRatings");
            Assert.Equal("review: this app", Phone.Reports.Last());
            Phone.Activate();
            // Closing keeps the Temp files; the offline launch that follows with OK queued leaves
            // Key_CleanBufferFile true, and an online launch with Cancel queued leaves it false.
            Phone.Close();
            Assert.NotEmpty(IsolatedStorageFile.GetUserStoreForApplication().GetFileNames("Temp/*"));
            Launch(false, false, MessageBoxResult.OK);
            Assert.True(AppSettings.Get(AppSettings.Key_CleanBufferFile, false));
            Phone.Close();
            Launch(false, true, MessageBoxResult.Cancel);
            Assert.False(AppSettings.Get(AppSettings.Key_CleanBufferFile, true));

            Phone.Open("/Config/Config_Intro.xaml");
            // OK answers the reset question; the app exits with "Init Exit", and after Boot no
            // UserID is stored.
            Phone.Answers.Enqueue(MessageBoxResult.OK);
            Phone.Tap("初始化");
            Assert.Contains("Init Exit", Phone.ExitReason);
            Phone.Boot();
            Assert.False(AppSettings.ContainsKey("UserID"));
        }

        [Fact]
        public void AboutShowsTheVersionAndOpensTheWebLinksAndPhoneNumbers()
        {
            Home();
            Phone.Tap("关于");
            Assert.Equal("软件版本号：1.5.0.0", Text("txtVer"));
            Phone.Tap("txt3");
            Assert.Equal("web: http://www.magazine.example", Phone.Reports.Last());
            Phone.Activate();
            Phone.Tap("txt1");
            Assert.Equal("call: 860000000000", Phone.Reports.Last());
        }

        [Fact]
        public void SwitchingAwayAndBackKeepsTheSessionAndClosingClearsIt()
        {
            Home();
            string parameter = App.UrlParameter;
            // After Deactivate, InterfaceUrlRoot is cleared by hand, and Activate must restore it
            // and keep the same URL parameter.
            Phone.Deactivate();
            App.InterfaceUrlRoot = null;
            Phone.Activate();
            Assert.Equal("http://interface.magazine.example", App.InterfaceUrlRoot);
            Assert.Equal(parameter, App.UrlParameter);
            Phone.Close();
            // A fresh PhoneApplicationService is created before checking that no URL parameter is
            // left in RuntimeStatus after Close.
            new PhoneApplicationService();
            Assert.False(RuntimeStatus.ContainsKey(RuntimeStatus.Key_UrlParameter));
        }

        [Fact]
        public void FavouritesAndHistoryFromVersion130AreConvertedAtLaunch()
        {
            // Starts from an empty store holding favourites and history in the single-string
            // format; the launch must convert both into lists and record app version 1.5.0.
            PhoneFolder.Fresh();
            AppSettings.Set(AppSettings.Key_MagCollect, "311¦旅行家§2012年1月刊§12年01月01日§http://images.magazine.example/cover/311.png");
            AppSettings.Set(AppSettings.Key_MagReadLog, "211¦财经周刊§第1期§12年01月06日§http://images.magazine.example/cover/211.png");
            AppSettings.Save();
            Launch(false, true, MessageBoxResult.Cancel);
            Assert.Equal("1.5.0", AppSettings.Get("Key_AppVersion", ""));
            Phone.Tap("杂志收藏");
            Assert.Equal(new[] { 311 }, Ids("lstMagCollect"));
            Assert.Contains("| 旅行家 | 2012年1月刊 | 12年01月01日", Phone.Screen());
            Phone.Back();
            Phone.Tap("最近阅读");
            Assert.Equal(new[] { 211 }, Ids("lstMagRead"));
        }
    }
}
