// Channels, themes, settings, the image cache and the picture viewer (jobs 35-39), played through the
// phone host (stubs/PhoneHost) in-process against the in-process stand-in server, each on a clean
// isolated store; other seed users act through the server's own endpoints.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using dratania;
using dratania.Models;
using dratania.Models.NetWorker;
using dratania.ViewModels;
using Microsoft.Phone;
using Microsoft.Phone.Shell;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Server;
using Xunit;

namespace Dratania.Tests
{
    [Collection("App")]
    public class ChannelThemeSettingTests : HostTest
    {
        /// <summary>
        /// Opens the pivot item at index 3 and taps the named button there. The channel, theme and
        /// settings tests all reach their pages this way, so the phone must already be on the main
        /// page.
        /// </summary>
        void More(string button)
        {
            _phone.Do("select _pivot 3");
            _phone.Do("tap " + button);
        }

        /// <summary>A seed user posting to the service directly (a password grant, then the post), a picture as the "pic" part.</summary>
        JToken As(string name, string path, string form, byte[] pic = null)
        {
            // A fresh client is created for each call and disposed when the method returns. Every
            // call asks for a new grant, and Store.Grant hands back the user's last token
            // unchanged while that token has not expired.
            using var http = new HttpClient();
            // Blocks on Result and returns the body text whatever the status code, so an API error
            // reaches the caller as its JSON body rather than as an exception.
            string Post(string p, HttpContent c) => http.PostAsync(_server.BaseUrl + p, c).Result.Content.ReadAsStringAsync().Result;
            string token = (string)JObject.Parse(Post("/oauth2/access_token", new StringContent("grant_type=password&username=" + name + "&password=" + name + "123",
                Encoding.UTF8, "application/x-www-form-urlencoded")))["access_token"];
            // Without a picture, the form is appended to the token in a url-encoded body, so
            // callers pass name=value pairs such as "status=..."; with a picture, the same text
            // becomes the raw value of the "status" part.
            if (pic == null)
                return JToken.Parse(Post(path, new StringContent("access_token=" + token + "&" + form, Encoding.UTF8, "application/x-www-form-urlencoded")));
            // The part names are passed already quoted so the part headers carry name="..." in
            // quotes, which is the only form the server's Attribute pattern matches. The "pic"
            // part also gets a filename, so it lands in Request.Files instead of Args.
            var multi = new MultipartFormDataContent { { new StringContent(token), "\"access_token\"" }, { new StringContent(form), "\"status\"" }, { new ByteArrayContent(pic), "\"pic\"", "\"pic\"" } };
            return JToken.Parse(Post(path, multi));
        }

        /// <summary>
        /// Takes the store lock because the server runs each request on a pool thread inside
        /// lock(Store). The id comes back as a string, so callers that need a number parse it
        /// again.
        /// </summary>
        string Uid(string name) { lock (_server.Store) return _server.Store.ByName(name).Id.ToString(); }

        /// <summary>
        /// Settings are kept per account under the key followed by the current uid; for a user with
        /// id 1000001, "RefreshCount" is read from "RefreshCount1000001". A stored value that is
        /// not a string gives null.
        /// </summary>
        string Setting(string key) => FileHelper.LoadSetting(key + App.Accounts.CurrentUser.Uid) as string;

        /// <summary>A JPEG of width x height.</summary>
        static byte[] Jpeg(int width, int height)
        {
            using var bmp = new SkiaSharp.SKBitmap(width, height);
            // Every pixel gets one colour; only the width and height matter to the tests that
            // decode the result.
            bmp.Erase(new SkiaSharp.SKColor(200, 80, 40));
            using var data = bmp.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 90);
            return data.ToArray();
        }

        /// <summary>An 8x6 two-frame animated GIF (each frame's LZW data restarts every two pixels).</summary>
        static byte[] Gif()
        {
            var g = new MemoryStream();
            // Writes each int as one byte, keeping only its low eight bits.
            void W(params int[] b) { foreach (var x in b) g.WriteByte((byte)x); }
            g.Write(Encoding.ASCII.GetBytes("GIF89a"));
            W(8, 0, 6, 0, 0xF1, 0, 0, 255, 0, 0, 0, 0, 255, 255, 255, 255, 0, 0, 0);
            for (int f = 0; f < 2; f++)
            {
                W(0x21, 0xF9, 4, 0, 20, 0, 0, 0, 0x2C, 0, 0, 0, 0, 8, 0, 6, 0, 0);
                var codes = new System.Collections.Generic.List<int>();
                // Walks the 48 pixels of the 8x6 image, with i%8/2 as the column pair and i/8/2 as
                // the row pair, so colours alternate in 2x2 blocks and frame 1 flips every block.
                // For frame 0: i=0 gives 0, i=2 gives 1, i=8 gives 0 and i=16 gives 1.
                for (int i = 0; i < 48; i++) { if (i % 2 == 0) codes.Add(4); codes.Add((f + i % 8 / 2 + i / 8 / 2) % 2); }
                codes.Add(5);
                var packed = new System.Collections.Generic.List<byte>();
                int bits = 0, n = 0;
                // Each code takes 3 bits, packed from the least significant bit upward, and a byte
                // is emitted whenever 8 or more bits are pending. Codes 4, 0, 0 fill 9 bits, so
                // byte 4 is written and 1 bit stays pending.
                foreach (int c in codes) { bits |= c << n; n += 3; while (n >= 8) { packed.Add((byte)bits); bits >>= 8; n -= 8; } }
                // Flushes the last, partly filled byte.
                if (n > 0) packed.Add((byte)bits);
                // All the data goes in one sub-block, with its length first and a zero length
                // after it. 73 codes of 3 bits each are 219 bits, or 28 bytes, well under the
                // 255-byte limit of a GIF sub-block.
                W(2, packed.Count); g.Write(packed.ToArray()); W(0);
            }
            W(0x3B);
            return g.ToArray();
        }

        // ---- job 36: channels ---------------------------------------------------------------------------

        [Fact]
        public void Job36_ChannelsOfEachTypeOpenAndTheChannelInfoReplyRefreshesTheList()
        {
            SignIn("alice");
            More("频道");
            string list = _phone.Do("show");
            // Before any channel-server reply, the list comes from the bundled channel file and
            // holds 8 entries.
            Assert.Contains("Channels list (8 items)", list);

            _phone.Do("select Channels 3");   // 热门微博 (weibo): Bob's and Carol's statuses
            string channel = _phone.Do("show");
            Assert.Contains("ApplicationTitle text \"热门微博\"", channel);
            Assert.Contains("StatusList list (3 items)", channel);
            // The channel shows only Bob's and Carol's statuses, never the signed-in user's own.
            Assert.DoesNotContain("Alice |", channel);
            _phone.Do("select StatusList 1");
            Assert.Contains("广州的早茶真好吃", _phone.Do("show"));
            _phone.Do("back");

            long first, second, third;
            // Ids from NextId only grow, so sorting by id, newest first, should match the order of
            // list items 0, 1 and 2 acted on below.
            lock (_server.Store)
            {
                var channelUids = new[] { long.Parse(Uid("bob")), long.Parse(Uid("carol")) };
                var ids = _server.Store.Live.Where(s => channelUids.Contains(s.Uid)).OrderByDescending(s => s.Id).Select(s => s.Id).ToList();
                (first, second, third) = (ids[0], ids[1], ids[2]);
            }
            // The three context-menu actions hit three different statuses: a favourite on the
            // first, a comment on the second, a repost on the third.
            _phone.Do("hold StatusList 0");
            _phone.Do("menu 收藏");
            _phone.Do("hold StatusList 1");
            _phone.Do("menu 评论");
            _phone.Do("type tbContent 好吃吗");
            _phone.Do("tap 发送");
            _phone.Do("hold StatusList 2");
            _phone.Do("menu 转发");
            _phone.Do("type tbContent 转一下");
            _phone.Do("tap 发送");
            // Each action must have reached the server as the matching record, by the signed-in
            // user and on the expected status.
            lock (_server.Store)
            {
                long me = long.Parse(Uid("alice"));
                Assert.Contains(_server.Store.Favorites, f => f.Uid == me && f.StatusId == first);
                Assert.Contains(_server.Store.Comments, c => c.Uid == me && c.StatusId == second && c.Text == "好吃吗");
                Assert.Contains(_server.Store.Statuses, s => s.Uid == me && s.RepostOf == third && s.Text == "转一下");
            }

            _phone.Do("back");
            _phone.Do("select Channels 6");   // 热门评论 (comment)
            Assert.Contains("StatusList list (1 items)\n    [0] Carol | @Carol:广州的早茶真好吃", _phone.Do("show").Replace("\r", ""));
            _phone.Do("back");
            _phone.Do("select Channels 5");   // 热门转发 (repost)
            Assert.Contains("StatusList list (1 items)\n    [0] Bob | @Bob:今天写了一整天代码。", _phone.Do("show").Replace("\r", ""));
            _phone.Do("back");
            lock (_server.Store) _server.Store.ExpireToken("alice");   // its expired-token reply is seen, and the token renewed
            _phone.Do("select Channels 5");
            // Authenticate throws on an unknown or expired token, so this passes only if the app
            // replaced its stored token with a fresh grant after the expired-token reply.
            lock (_server.Store) Assert.Equal("alice", _server.Store.Authenticate(Account.Decode(App.Accounts.CurrentUser.Token))?.Name);
            _phone.Do("back");
            _phone.Do("select Channels 7");   // 晴天 (topic): the topic search
            string topic = _phone.Do("show");
            // A topic channel does not open a channel page; it navigates to the search page with
            // Mode=2 and the escaped topic as Qkey.
            Assert.StartsWith("page: SearchPage /Pages/SearchPage.xaml?Mode=2&Qkey=" + Uri.EscapeDataString("晴天"), topic);
            Assert.Contains("StatusList list (2 items)", topic);
            _phone.Do("back");
            // A web channel launches a browser task instead of navigating inside the app.
            Assert.Contains("task: WebBrowser Uri=http://blog.example/", _phone.Do("select Channels 4"));   // 官方博客 (web)

            // each detail page asked the channel server; its list is kept and shown from now on
            _phone.Do("back");
            More("频道");
            string refreshed = _phone.Do("show");
            // Once the channel server has answered, its 5 served entries replace the 8 bundled
            // ones.
            Assert.Contains("Channels list (5 items)", refreshed);
            Assert.Contains("[0] 好友微博", refreshed);
        }

        // ---- job 37: theme -----------------------------------------------------------------------------

        [Fact]
        public void Job37_ThemeChangeMovesTheMarkRecoloursMainPageAndOutlivesARestart()
        {
            SignIn("alice");
            More("主题");
            // With no choice made yet, the default theme carries the mark.
            Assert.Contains("defaultmark text", _phone.Do("show"));
            _phone.Do("tap 粉色");
            Assert.StartsWith("page: MainPage", _phone.Do("show"));
            var bar = _phone.Page.ApplicationBar;
            // The pink app-bar colour, the same value ThemeColoursAreReadFromEachThemesConfig
            // expects for pinkTheme.
            Assert.Equal(Color.FromArgb(0xFF, 0xE7, 0x54, 0x80), bar.BackgroundColor);
            Assert.Equal(@"\Theme\pinkTheme\home_button_refresh.png", ((ApplicationBarIconButton)bar.Buttons[0]).IconUri.OriginalString);
            _phone.Do("back");
            Assert.True(_phone.Exited);   // the back stack was cleared

            // A new Phone on the same isolated store and server stands for a restart, so the theme
            // must be read back from saved storage.
            _phone = new Phone(new StringWriter(), _store, _server);
            _phone.Start();
            Assert.Equal(Color.FromArgb(0xFF, 0xE7, 0x54, 0x80), _phone.Page.ApplicationBar.BackgroundColor);
            // The exact path, with mixed separators, is asserted as is; the next line checks that
            // it still resolves to a resource.
            Assert.Equal(@"\Theme\pinkTheme/theme_pic.png", App.ViewModel.CurrentThemePic);   // the theme button's picture
            Assert.NotNull(Application.GetResourceStream(new Uri(App.ViewModel.CurrentThemePic, UriKind.Relative)));
            More("主题");
            string marks = _phone.Do("show");
            Assert.Contains("pinkmark text", marks);
            Assert.DoesNotContain("defaultmark text", marks);
        }

        /// <summary>Each theme's app-bar colour is read from its config.xaml's first line, the tray colour from its style.</summary>
        [Fact]
        public void ThemeColoursAreReadFromEachThemesConfig()
        {
            SignIn("alice");
            // Each colour is written as 0xRRGGBB and split by shifts. For 0x8B5A2B, >>16 gives
            // 0x8B, >>8 cast to byte gives 0x5A, and the plain cast gives 0x2B.
            foreach (var (theme, rgb) in new[] { ("DefaultTheme", 0x1F1F1F), ("catTheme", 0x8B5A2B), ("nightTheme", 0x000000), ("pinkTheme", 0xE75480) })
            {
                App.MyTheme.SetTheme(theme);
                Assert.Equal(Color.FromArgb(0xFF, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb), App.MyTheme.AppBarBrush);
                Assert.Equal(Colors.White, App.MyTheme.SystemTrayColor);
            }
            // The "+0.5" suffix scales the alpha: 0xFF times 0.5 is 127.5, which is expected as
            // 0x80.
            Assert.Equal(Color.FromArgb(0x80, 0x11, 0x22, 0x33), AppTheme.GetColorFromHexa("#FF112233+0.5"));
        }

        // ---- job 38: settings ---------------------------------------------------------------------------

        [Fact]
        public void Job38_EachSettingIsSavedAndTakesEffect()
        {
            // The picture is posted before sign-in, so the first timeline load already shows it at
            // index 0.
            As("bob", "/2/statuses/upload.json", "有图", Jpeg(40, 30));
            SignIn("alice");
            var listed = App.ViewModel.FriendsTimeline.Statuses[0];
            Assert.Equal(("有图", Visibility.Visible), (listed.text, listed.HasPicUI));
            More("设置");
            string page = _phone.Do("show");
            Assert.Contains("RefreshCount picker 刷新条数: 20 | *40", page);
            Assert.Equal("40", Setting("RefreshCount"));   // opening the page changes nothing

            // Turns ShowPic and Playsound off and Location on, then picks the first entry of each
            // picker: 20 for RefreshCount and "h" for ImageQuality.
            _phone.Do("tap ShowPic");
            _phone.Do("tap Playsound");
            _phone.Do("tap Location");
            _phone.Do("select RefreshCount 0");
            _phone.Do("select ImageQuality 0");
            Assert.Equal(("False", "False", "True", "20", "h"), (Setting("ShowPic"), Setting("PlaySound"), Setting("LocationAccess"), Setting("RefreshCount"), Setting("ImageQuality")));
            _phone.Do("back");
            // A status that is already listed hides its picture without a reload.
            Assert.Equal(Visibility.Collapsed, listed.HasPicUI);   // pictures in lists are off

            // These posts have no picture, so each form is a url-encoded "status=..." pair.
            for (int i = 1; i <= 25; i++) As("bob", "/2/statuses/update.json", "status=第" + i + "条");
            _phone.Do("select _pivot 0");
            _phone.Do("tap 刷新");
            // With RefreshCount now 20, one refresh brings only 20 of the 25 new posts; the 5
            // oldest new ones are not fetched.
            Assert.Contains("TimeLineList list (26 items)", _phone.Do("show"));   // 20 newer + the 6 there were   // 20 newer + the 6 there were

            _phone.Do("tap 写微博");
            // Location access was switched on above, so tapping 位置 must not raise a consent
            // message.
            Assert.DoesNotContain("message:", _phone.Do("tap 位置"));   // consent given: no question
            _phone.Do("back");
            _phone.Do("back");

            More("设置");
            // Language index 1 is English. Returning to the main page rebuilds its pivot and
            // app-bar texts, and index 0 switches back to Chinese.
            _phone.Do("select Language 1");
            _phone.Do("back");
            string english = _phone.Do("show");
            Assert.StartsWith("page: MainPage", english);
            Assert.Contains("*Member center", english);
            Assert.Contains("appbar button: Refresh", english);
            More("设置");
            _phone.Do("select Language 0");
            _phone.Do("back");
            string chinese = _phone.Do("show");
            Assert.Contains("*会员中心", chinese);
            Assert.Contains("appbar button: 刷新", chinese);
        }

        // ---- job 39: clear the image cache -------------------------------------------------------------

        [Fact]
        public void Job39_ClearingTheCacheDeletesTheCachedPictures()
        {
            As("bob", "/2/statuses/upload.json", "有图", Jpeg(40, 30));
            SignIn("alice");
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            // Both cache folders must hold files after sign-in, the posted picture and the
            // avatars, so the empty result afterwards shows deletion rather than a cache that was
            // never filled.
            string statusImages = Path.Combine("\\Cache\\StatusImage", "*"), userPics = Path.Combine("\\Cache\\UserPic", "*");
            Assert.NotEmpty(store.GetFileNames(statusImages));
            Assert.NotEmpty(store.GetFileNames(userPics));

            More("设置");
            _phone.Do("tap clearButton");
            Assert.Contains("timelineMSG ToastPrompt \"清理完毕!\"", _phone.Do("show"));
            Assert.Empty(store.GetFileNames(statusImages));
            Assert.Empty(store.GetFileNames(userPics));
        }

        // ---- job 35: the picture viewer -----------------------------------------------------------------

        [Fact]
        public void Job35_PictureIsShownAndSavedAndAGifPlays()
        {
            // The GIF is posted first, so the photo is newer and comes first in the channel list;
            // its idstr is kept for the save check.
            As("bob", "/2/statuses/upload.json", "会动的图", Gif());
            string id = (string)As("bob", "/2/statuses/upload.json", "拍了张照片", Jpeg(450, 240))["idstr"];
            SignIn("alice");
            More("频道");
            _phone.Do("select Channels 3");

            _phone.Do("tap picture");   // the newest: the photo
            string viewer = _phone.Do("show");
            Assert.StartsWith("page: ImageBrowsePage", viewer);
            Assert.Contains("ImageBrowser image " + _server.BaseUrl + "/bmiddle/", viewer);
            var vm = (ImageBrowserViewModel)_phone.Page.DataContext;
            // The decoded size equals the uploaded 450x240, so the viewer holds the downloaded
            // picture rather than a thumbnail.
            Assert.Equal((450, 240), (vm.ViewImage.PixelWidth, vm.ViewImage.PixelHeight));
            Assert.Equal(Visibility.Collapsed, vm.ProgressBar);
            // A pinch factor of 2 should show as scale 2,2 with no offset.
            _phone.Do("pinch ImageBrowser 2");
            Assert.Contains(" scale 2,2 offset 0,0", _phone.Do("show"));
            Assert.Contains("saved picture: " + id, _phone.Do("tap 保存"));
            var saved = new BitmapImage();
            // The saved file is named by the status id and must decode to the full 450-pixel
            // width.
            saved.SetSource(new MemoryStream(File.ReadAllBytes(Path.Combine(PhoneDevice.PicturesFolder, id))));
            Assert.Equal(450, saved.PixelWidth);

            _phone.Do("back");
            // Depth-first walk over the visual tree, the root included; null gives an empty
            // sequence.
            System.Collections.Generic.IEnumerable<DependencyObject> Tree(DependencyObject d) =>
                d == null ? new DependencyObject[0] : new[] { d }.Concat(Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(d)).SelectMany(i => Tree(VisualTreeHelper.GetChild(d, i))));
            // "tap picture" would take the first match, the photo, so the GIF's button is found by
            // its "picture" tag and the text of the status it is bound to.
            var gifButton = Tree((DependencyObject)_phone.Page.FindName("StatusList")).OfType<ButtonBase>()
                .First(b => (b.Tag as string) == "picture" && b.DataContext is RawStatus r && r.text == "会动的图");
            // Tapping outside the command interpreter, so the phone is run until idle to let
            // navigation and the download finish.
            PhoneInput.Tap(gifButton);
            _phone.RunUntilIdle();
            Assert.StartsWith("page: ImageBrowsePage", _phone.Do("show"));
            // The app bar is hidden while a GIF is shown.
            Assert.False(_phone.Page.ApplicationBar.IsVisible);
            var gif = ((ImageBrowserViewModel)_phone.Page.DataContext).GifImage;
            // The decoded GIF keeps the 8-pixel width that Gif() builds.
            Assert.Equal(8, ImageTools.ImageExtensions.ToBitmap(gif).PixelWidth);
        }

        /// <summary>The viewer downloads the middle size unless the phone says Wi-Fi (original) or mobile with a long
        /// picture (wap690).</summary>
        [Fact]
        public void ViewerAsksForThePictureSizeTheNetworkCallsFor()
        {
            // The last URL segment is the picture name with its extension, for example "<id>.jpg"
            // for a JPEG.
            string pic = ((string)As("bob", "/2/statuses/upload.json", "图", Jpeg(20, 60))["bmiddle_pic"]).Split('/').Last();
            SignIn("alice");
            var thumb = new BitmapImage();
            thumb.SetSource(new MemoryStream(Jpeg(20, 60)));
            // The cached thumbnail has the same 20x60 shape as the upload, three times as tall as
            // it is wide.
            App.ImageCache = new ImageCache(thumb, "x", 25);
            // Sets the network type, clears the server's picture-request log, opens the viewer
            // with the three sizes and returns every path requested. Joining them with commas
            // means an expected single path also proves only one request was made.
            string Asked(NetWorkType net)
            {
                App.NetType = net;
                lock (_server.PictureRequests) _server.PictureRequests.Clear();
                new ImageBrowserViewModel().Init(_server.BaseUrl + "/thumbnail/" + pic, _server.BaseUrl + "/bmiddle/" + pic, _server.BaseUrl + "/large/" + pic);
                _phone.RunUntilIdle();
                lock (_server.PictureRequests) return string.Join(",", _server.PictureRequests);
            }
            Assert.Equal("/bmiddle/" + pic, Asked(NetWorkType.NULL));
            Assert.Equal("/large/" + pic, Asked(NetWorkType.Wifi));
            Assert.Equal("/wap690/" + pic, Asked(NetWorkType.Mobile));
        }

        /// <summary>Every channel, bundled or from the channel server, has a type the code knows, and the bundled list has
        /// all five; a channel without an avatar takes the bundled picture for its name.</summary>
        [Fact]
        public void ChannelsHaveKnownTypesAndAvatarsFallBackToTheBundledPictures()
        {
            SignIn("alice");
            var bundled = JArray.Parse(FileHelper.ReadAllString("/dratania;component/channel.txt")).Select(t => new ChannelItem(t)).ToList();
            // Asks the channel server directly as the signed-in user; its entries sit under
            // "response".
            var served = ((JArray)As("alice", "/v1/channelinfo", "weicoversion=9")["response"]).Select(t => new ChannelItem(t)).ToList();
            var known = Enum.GetNames(typeof(ChannelItem.ChannelType));
            Assert.All(bundled.Concat(served), c => Assert.Contains(c.type, known));
            // The distinct types in the bundled list must equal the enum's names exactly, so every
            // channel type is covered.
            Assert.Equal(known.OrderBy(x => x), bundled.Select(c => c.type).Distinct().OrderBy(x => x));
            // 美食派对 is expected to show the bundled 热门话题 picture, while 官方博客 has its own.
            Assert.Equal("/Images/Channel/热门话题.jpg", bundled.Single(c => c.name == "美食派对").avatar);
            Assert.Equal("/Images/Channel/官方博客.jpg", bundled.Single(c => c.name == "官方博客").avatar);
            // Every bundled avatar under /Images/ must exist as an application resource.
            foreach (var c in bundled.Where(c => c.avatar.StartsWith("/Images/")))
                Assert.NotNull(Application.GetResourceStream(new Uri(c.avatar, UriKind.Relative)));
        }
    }
}
