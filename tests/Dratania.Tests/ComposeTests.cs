// The compose jobs (new status with topic, @name, emoticon, place and picture; drafts; the Start tile),
// played through the phone host (stubs/PhoneHost) in-process against the in-process stand-in server,
// each on a clean isolated store; plus the rules they rest on (remaining count, draft storage, upload sizes).
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using dratania;
using dratania.Models;
using PhoneHost;
using Server;
using SkiaSharp;
using Xunit;

namespace Dratania.Tests
{
    /// <summary>
    /// Runs in the xUnit "App" collection, so it never runs in parallel with the other classes in
    /// that collection. xUnit builds a new instance for every test, so the constructor's sign-in
    /// runs before each test body.
    /// </summary>
    [Collection("App")]
    public class ComposeTests : HostTest
    {
        /// <summary>
        /// Signs in through the sign-in page by typing the name and password and tapping 登录. Every
        /// test therefore starts on the signed-in home page with App.Accounts.CurrentUser set, and
        /// the draft storage test reads that uid without signing in itself.
        /// </summary>
        public ComposeTests()
        {
            _phone.Do("type tbName alice");
            _phone.Do("type tbPassWord alice123");
            _phone.Do("tap 登录");
        }

        /// <summary>
        /// Locks the same Store object the other reads lock, so the query does not interleave with
        /// a request that writes to it. It takes the last matching entry, so the result is the
        /// newest post only while Statuses keeps posting order. It returns null when she has no
        /// status.
        /// </summary>
        Server.Status LastOfAlice()
        {
            lock (_server.Store)
                return _server.Store.Statuses.LastOrDefault(s => s.Uid == _server.Store.ByName("alice").Id);
        }

        /// <summary>A photo file, width x height: noise (it compresses badly, so the file is large) or one colour (small).</summary>
        string Photo(int width, int height, bool noise = true)
        {
            using var bmp = new SKBitmap(width, height);
            // Four bytes per pixel, so 2000x1500 needs 12,000,000 bytes; with noise off every
            // colour byte stays zero and the picture is a single colour.
            var px = new byte[width * height * 4];
            // The seed is the width, so the same size always gives the same noise and the same
            // file size from run to run.
            if (noise) new Random(width).NextBytes(px);
            // Every fourth byte is the alpha of a 4-byte pixel; setting it to 255 makes all pixels
            // opaque, whatever the colour bytes hold.
            for (int i = 3; i < px.Length; i += 4) px[i] = 255;
            // Writes straight into the bitmap's pixel memory, which works only while each row is
            // exactly width*4 bytes long.
            System.Runtime.InteropServices.Marshal.Copy(px, 0, bmp.GetPixels(), px.Length);
            // The name depends on the size alone, so a second call with the same size overwrites
            // the first file; every caller here asks for distinct sizes.
            string path = Path.Combine(_store, "photo" + width + "x" + height + ".jpg");
            // JPEG at quality 100: random pixels barely compress and give a large file, while one
            // colour gives a tiny file at the same dimensions.
            using (var data = bmp.Encode(SKEncodedImageFormat.Jpeg, 100))
                File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        [Fact]
        public void Job23_TextWithTopicMentionEmoticonAndPlaceShowsOnTheHomeTimeline()
        {
            _phone.Do("tap 写微博");
            _phone.Do("type tbContent sunny #晴天#");
            // The @ button opens the search page as a picker, and choosing the first result
            // appends the name to the text.
            _phone.Do("tap @");
            _phone.Do("type tbSearch bob");
            _phone.Do("select searchList 0");
            _phone.Do("tap 表情");
            _phone.Do("tap 颜文字");
            _phone.Do("tap ^_^");
            // The first place request raises the consent prompt; the test goes on to receive a
            // fix, and Job25 checks that the consent is stored.
            Assert.Contains("message: 提示: 允许使用您的地理位置吗?", _phone.Do("tap 位置"));
            _phone.Do("position 39.9163 116.3972");
            _phone.Do("select _locationList 0");
            // Built piece by piece: "sunny #晴天#" as typed, "@bob " from the picker with its
            // trailing space, "^_^" from the emoticon panel, then the place tag appended directly.
            string text = "sunny #晴天#@bob ^_^我在:#故宫博物院#";   // typed lines are trimmed
            Assert.Contains("tbContent textbox \"" + text + "\"", _phone.Do("show"));

            _phone.Do("tap 发送");
            var posted = LastOfAlice();
            Assert.Equal(text, posted.Text);
            // xUnit rounds both values to 3 decimals before comparing, so small rounding of the
            // coordinates on the way to the server does not fail the check.
            Assert.Equal(39.9163, posted.Geo[0], 3);
            Assert.Equal(116.3972, posted.Geo[1], 3);
            _phone.Do("tap 刷新");
            string screen = _phone.Do("show");
            Assert.StartsWith("page: MainPage", screen);
            Assert.Contains("sunny #晴天#@bob", screen);
        }

        [Fact]
        public void Job24_PictureChosenChosenAgainDeletedChosenIsUploadedAtTheQualitySize()
        {
            _phone.Do("tap 设置");
            // With the long side capped at 480, a 2000x1500 photo scales by 480/2000 = 0.24 to
            // 480x360.
            _phone.Do("select ImageQuality 2");   // 低: the long side at most 480
            _phone.Do("back");
            string big = Photo(2000, 1500), other = Photo(800, 600);

            _phone.Do("tap 写微博");
            // With no photo chosen, the picture button opens the chooser at once; once a photo is
            // chosen it offers 重新选择 and 删除 instead.
            Assert.Contains("task: PhotoChooser", _phone.Do("tap takePic"));
            _phone.Do("photo " + other);
            // Choosing a photo while the text box is empty fills in a default text.
            Assert.Contains("tbContent textbox \"分享图片\"", _phone.Do("show"));
            _phone.Do("tap takePic");
            Assert.Contains("task: PhotoChooser", _phone.Do("tap 重新选择"));
            _phone.Do("photo " + big);
            _phone.Do("tap takePic");
            // 删除 clears the chosen photo, so the next tap on the picture button opens the chooser
            // straight away again.
            _phone.Do("tap 删除");
            Assert.Contains("task: PhotoChooser", _phone.Do("tap takePic"));
            _phone.Do("photo " + big);
            _phone.Do("tap takePic");
            _phone.Do("tap 重新选择");
            _phone.Do("photo");                    // cancelled: the chosen photo stays
            // The typed text replaces the default one, as the posted text shows.
            _phone.Do("type tbContent 看图");
            _phone.Do("tap 发送");

            var posted = LastOfAlice();
            Assert.Equal("看图", posted.Text);
            byte[] pic;
            lock (_server.Store) pic = _server.Store.Pictures[posted.Pic];
            using var uploaded = SKBitmap.Decode(pic);
            // Proves the 2000x1500 photo was sent and scaled to the low quality's long side:
            // 480x360.
            Assert.Equal(480, uploaded.Width);
            Assert.Equal(360, uploaded.Height);
        }

        [Fact]
        public void Job25_NearbyPlacesNearestFirstAndTheChosenOneIsTagged()
        {
            _phone.Do("tap 写微博");
            _phone.Do("tap 位置");
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The position command runs under a culture whose decimal separator is a comma, so the
            // coordinates must get through without using the current culture's number format.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");   // a decimal comma
            try { _phone.Do("position 31.2410 121.4890"); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            string list = _phone.Do("show");
            Assert.Contains("_locationList list", list);
            // The nearest place at these coordinates comes first in the list.
            Assert.Contains("[0] 外滩", list);
            _phone.Do("select _locationList 0");
            string screen = _phone.Do("show");
            // In an empty box the chosen place becomes the whole text, wrapped as 我在:#name#.
            Assert.Contains("tbContent textbox \"我在:#外滩#\"", screen);
            Assert.DoesNotContain("_locationList", screen);
            // The consent is kept per account under LocationAccess plus the uid, stored as
            // bool.TrueString.
            Assert.Equal(bool.TrueString, FileHelper.LoadSetting("LocationAccess" + App.Accounts.CurrentUser.Uid));
            Assert.DoesNotContain("message:", _phone.Do("tap 位置"));   // asked once
        }

        [Fact]
        public void Job26_TheMentionPickerHandsTheNameBackIntoTheText()
        {
            _phone.Do("tap 写微博");
            _phone.Do("type tbContent hi");
            _phone.Do("tap @");
            // The picker opens the search page with Mode=1; the plain search button opens it with
            // Mode=0.
            Assert.StartsWith("page: SearchPage /Pages/SearchPage.xaml?Mode=1", _phone.Do("show"));
            _phone.Do("type tbSearch carol");
            _phone.Do("select searchList 0");
            string screen = _phone.Do("show");
            Assert.StartsWith("page: NewStatusPage", screen);
            // The chosen name goes right after the existing text with no space before it and one
            // space after it.
            Assert.Contains("tbContent textbox \"hi@carol \"", screen);
        }

        [Fact]
        public void Job27_DraftSavedOnLeavingIsSentAgainAndLeavesTheListAnotherIsDeleted()
        {
            _phone.Do("tap 写微博");
            _phone.Do("type tbContent draft one");
            // Leaving the page with text in the box asks whether to save it; the draft list later
            // shows both drafts were kept.
            Assert.Contains("message: 保存到草稿箱吗?", _phone.Do("back"));
            System.Threading.Thread.Sleep(1100); // a draft's id is its save time in whole seconds
            _phone.Do("tap 写微博");
            _phone.Do("type tbContent draft two");
            _phone.Do("back");
            _phone.Do("tap 草稿箱");
            string drafts = _phone.Do("show");
            // The drafts list shows the newest first.
            Assert.Contains("[0] draft two", drafts);
            Assert.Contains("[1] draft one", drafts);

            _phone.Do("tap draft one");
            Assert.Contains("tbContent textbox \"draft one\"", _phone.Do("show"));
            // Sending an opened draft posts it, removes it from the stored drafts and returns to
            // the drafts page.
            _phone.Do("tap 发送");
            Assert.Equal("draft one", LastOfAlice().Text);
            drafts = _phone.Do("show");
            Assert.StartsWith("page: DraftPage", drafts);
            Assert.Contains("DraftList list (1 items)", drafts);
            Assert.DoesNotContain("draft one", drafts);

            // Deleting the only draft left removes all stored drafts, so Draft.Load returns null
            // instead of an empty list.
            _phone.Do("hold DraftList 0");
            _phone.Do("menu 删除");
            Assert.Contains("DraftList list (0 items)", _phone.Do("show"));
            Assert.Null(Draft.Load(App.Accounts.CurrentUser.Uid));
        }

        [Fact]
        public void Job28_PinnedComposeTilePostsThroughItsOwnPath()
        {
            _phone.Do("tap 写微博");
            // Pinning starts the tile task; after that the app bar offers to unpin instead.
            Assert.Contains("task: Tile", _phone.Do("tap 固定到开始屏幕"));
            Assert.Contains("appbar menu: 从开始屏幕卸载磁贴", _phone.Do("show"));
            _phone.Do("back");
            // The pinned tile opens the compose page with DefaultTitle=FromTile, which marks that
            // the page was started from the Start screen.
            Assert.Contains("/Pages/NewStatusPage.xaml?DefaultTitle=FromTile", _phone.Do("tiles"));

            _phone.Do("tile 1");
            Assert.StartsWith("page: NewStatusPage /Pages/NewStatusPage.xaml?DefaultTitle=FromTile", _phone.Do("show"));
            _phone.Do("type tbContent from the tile");
            string sent = _phone.Do("tap 发送");
            // Started from the tile, the page reports success with a message box itself; the main
            // page path reports it with a toast instead (see the send test in MainPageTests).
            Assert.Contains("message: 发送成功", sent);
            Assert.Equal("from the tile", LastOfAlice().Text);
        }

        /// <summary>The remaining count is MaxLength minus the length; the box takes no more than 140
        /// and an emoticon that would reach 140 is not added.</summary>
        [Fact]
        public void RemainingCountAndTheLengthCheckHoldForAnOverLongText()
        {
            _phone.Do("tap 写微博");
            // The remaining count is 140 minus 130 typed characters, which is 10.
            _phone.Do("type tbContent " + new string('a', 130));
            Assert.Contains("remainCount text \"10\"", _phone.Do("show"));
            // This replaces the content with 150 characters, of which the box keeps only 140.
            _phone.Do("type tbContent " + new string('b', 150));
            _phone.Do("tap 表情");
            _phone.Do("tap 颜文字");
            // The emoticon would take the text past 140, so it is not added and the text stays
            // unchanged.
            _phone.Do("tap ^_^");
            string screen = _phone.Do("show");
            Assert.Contains("tbContent textbox \"" + new string('b', 140) + "\"", screen);
            // 140 minus 140 leaves 0.
            Assert.Contains("remainCount text \"0\"", screen);
        }

        /// <summary>A draft with a picture keeps the picture as \Cache\Draft\&lt;id&gt;.jpg; the drafts are kept
        /// newest first under MyDraft+uid, read back with their picture, and deleting the last removes the key.</summary>
        [Fact]
        public void DraftStorageKeepsThePictureFileAndTheNewestFirst()
        {
            // The uid comes from the sign-in in the constructor; drafts are stored per account.
            string uid = App.Accounts.CurrentUser.Uid;
            byte[] jpeg = File.ReadAllBytes(Photo(64, 48));
            var withPic = new Draft("with picture", jpeg);
            // The text-only draft is saved second, so it is the newest and must be read back
            // first.
            Draft.Save(withPic);
            Draft.Save(new Draft("text only", null));

            Assert.Equal(withPic.Id + ".jpg", withPic.FileName);
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(iso.FileExists(Path.Combine(FileHelper.FILE_OF_DRAFT_PATH, withPic.FileName)));
            var loaded = Draft.Load(uid);
            Assert.Equal(new[] { "text only", "with picture" }, loaded.Select(d => d.Text));
            // DraftItem decodes the stored picture file; a width of 64 proves the bytes read back
            // are the saved photo.
            var item = new DraftItem(loaded[1]);
            Assert.Equal(64, item.Pic.PixelWidth);
            Assert.Equal(System.Windows.Visibility.Visible, item.HasPic);

            // The view model reads the same stored drafts, and Count is a string.
            var vm = new dratania.ViewModels.DraftViewModel();
            Assert.Equal("2", vm.Count);
            vm.Delete(loaded[0]);
            vm.Delete(loaded[1]);
            Assert.Equal("0", vm.Count);
            // After the last delete the MyDraft+uid setting is removed entirely, not left holding
            // an empty list.
            Assert.False(FileHelper.HasValueSetting("MyDraft" + uid));
        }

        /// <summary>A photo larger than the quality's long side is scaled to it, whether its file is large or
        /// small; a photo within it keeps its size.</summary>
        [Fact]
        public void UploadBytesAreScaledToTheLongSideWhateverTheFileSize()
        {
            // The noisy 2000x1500 file is large, the single-colour 1600x1200 file is small, and
            // 600x450 already fits within 640.
            string big = Photo(2000, 1500), plain = Photo(1600, 1200, noise: false), small = Photo(600, 450, noise: false);
            // Expected sizes: 2000x1500 times 640/2000 = 0.32 gives 640x480, 1600x1200 times 0.4
            // gives 640x480, and 600x450 stays unchanged.
            foreach (var (path, w, h) in new[] { (big, 640, 480), (plain, 640, 480), (small, 600, 450) })
            {
                var image = new System.Windows.Media.Imaging.BitmapImage();
                byte[] file = File.ReadAllBytes(path);
                image.SetSource(new MemoryStream(file));
                // The file length and 512000 are passed with the 640 long side, and the test
                // expects the output size to depend only on the long side, whatever the file size.
                byte[] upload = ImageCache.BitmapImageToBytes_WidthHeight(image, file.Length, 512000, 640);
                using var bmp = SKBitmap.Decode(upload);
                Assert.Equal((w, h), (bmp.Width, bmp.Height));
            }
        }
    }
}
