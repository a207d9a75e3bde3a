// Jobs 13-22: a status in detail, its comments and reposts, comment/repost/reply, delete, copy and share,
// favourite, and the links in its text, played through the phone host against the in-process stand-in
// server; plus the rules they rest on (text splitting, comment_ori, who may delete).
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using dratania;
using dratania.Models;
using PhoneHost;
using Server;
using Xunit;
using Xunit.Abstractions;

namespace Dratania.Tests
{
    [Collection("App")]
    public class StatusDetailTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh phone whose output is discarded and which uses a new store
        /// folder, so no saved state carries over between tests.
        /// </summary>
        readonly Phone _phone = new Phone(TextWriter.Null, Phone.NewStoreFolder());
        readonly ITestOutputHelper _out;
        Store S => _phone.Server.Store;

        public StatusDetailTests(ITestOutputHelper output) { _out = output; }

        public void Dispose() => _phone.Dispose();

        /// <summary>
        /// Every command and its output are echoed to the xUnit test output, so a failed test shows
        /// the whole session that led to it.
        /// </summary>
        string Do(string line) { var o = _phone.Do(line); _out.WriteLine("> " + line + "\n" + o); return o; }

        /// <summary>
        /// The password is the name followed by "123", so "alice" signs in with "alice123".
        /// </summary>
        void SignIn(string name)
        {
            _phone.Start();
            Do("type tbName " + name);
            Do("type tbPassWord " + name + "123");
            Do("tap 登录");
        }

        /// <summary>Taps the status with this text in the home timeline; returns what the detail page shows.</summary>
        string Open(string text)
        {
            var list = (ListBox)_phone.Page.FindName("TimeLineList");
            // FindIndex returns -1 when no status matches, and the assertion that follows turns
            // that into a readable failure.
            int i = list.Items.Cast<RawStatus>().ToList().FindIndex(s => s.text.Contains(text));
            Assert.True(i >= 0, "not in the timeline: " + text);
            Do("select TimeLineList " + i);
            return Do("show");
        }

        /// <summary>
        /// First throws when the user has no live status containing the text, so a seed status the
        /// test relies on must already exist.
        /// </summary>
        Server.Status Seed(string user, string text) => S.Live.First(x => x.Uid == S.ByName(user).Id && x.Text.Contains(text));

        Server.Status Post(string user, string text, bool picture = false, Server.Status repostOf = null)
        {
            // The status is added straight to the server store with the current time as its
            // creation time, so it is the newest and appears at the top of timelines.
            var s = new Server.Status { Id = S.NextId(), Uid = S.ByName(user).Id, Text = text, Created = DateTimeOffset.Now };
            // The picture key is "pic" plus the status id and is stored with a blank JPEG; test 13
            // expects the detail page to load it from /bmiddle/pic{Id}.jpg.
            if (picture) { s.Pic = "pic" + s.Id; S.Pictures[s.Pic] = S.BlankJpeg; }
            // Root always points at the first status in a chain: a repost of status 5 (Root 0)
            // gets Root 5, and a repost of that repost also gets Root 5.
            if (repostOf != null) { s.RepostOf = repostOf.Id; s.Root = repostOf.Root != 0 ? repostOf.Root : repostOf.Id; }
            S.Statuses.Add(s);
            return s;
        }

        Server.Comment Comment(string user, Server.Status s, string text)
        {
            var c = new Server.Comment { Id = S.NextId(), Uid = S.ByName(user).Id, StatusId = s.Id, Text = text, Created = DateTimeOffset.Now };
            S.Comments.Add(c);
            return c;
        }

        CaldeVia.StatusDetailListBox Detail => (CaldeVia.StatusDetailListBox)_phone.Page.FindName("detailStatus");

        // ------------------------------------------------------------------ jobs

        [Fact] // 13
        public void ReadsAStatusInDetail()
        {
            var s = Post("bob", "拍了一张照片", picture: true);
            Comment("carol", s, "好看");
            SignIn("alice");
            var shown = Open("拍了一张照片");
            Assert.Contains("text \"Bob\"", shown);
            Assert.Contains("StatusTextRTB text \"拍了一张照片\"", shown);
            Assert.Contains("statusImage image " + S.BaseUrl + "/bmiddle/pic" + s.Id + ".jpg", shown);
            // One comment and no reposts give a count line of 转发:0 | 评论:1.
            Assert.Contains("text \"转发:0 | 评论:1\"", shown);
            int depth = App.ViewModel.StackRawStatus.Count;
            // The status stack depth is recorded before tapping 刷新 and compared afterwards, to
            // show that the tap does not leave the page or pop the stack.
            Do("tap 刷新");                                                   // stays here: nothing left on the status stack
            Assert.Equal(depth, App.ViewModel.StackRawStatus.Count);
            Do("tap statusImage");
            Assert.Equal("ImageBrowsePage", _phone.Page.GetType().Name);
        }

        [Fact] // 14
        public void PagesCommentsAndRepostsByPull()
        {
            var s = Seed("bob", "周六见");
            for (int i = 0; i < 10; i++) Comment("carol", s, "评论" + i);
            Post("dave", "转发一下", repostOf: s);
            SignIn("alice");
            Open("周六见");
            Do("select displayPivot 1");
            // Ten comments are seeded but only 8 show at first; pulling at the bottom loads the
            // remaining 2, and pulling at the top after one more comment brings the count to 11
            // with the newest comment at index 0.
            Assert.Contains("(8 items)", Do("show"));
            Do("pull commentList bottom");
            Assert.Contains("(10 items)", Do("show"));
            Comment("dave", s, "最新的评论");
            Do("pull commentList top");
            var shown = Do("show");
            Assert.Contains("(11 items)", shown);
            Assert.Contains("[0] Dave | 最新的评论", shown);
            Do("select displayPivot 2");
            Assert.Contains("[0] Dave | 转发一下", Do("show"));
            Do("select repostList 0");                                       // the repost opens in place
            var shownRepost = Do("show");
            Assert.Contains("StatusTextRTB text \"转发一下\"", shownRepost);
            // The repost shows its own text, with the original status's author and text shown
            // below it.
            Assert.Contains("RetweetTextRTB text \"@Bob:好的 @Alice 周六见 #晴天#\"", shownRepost);
        }

        [Fact] // 15
        public void CommentsAndAlsoReposts()
        {
            var s = Seed("bob", "周六见");
            SignIn("alice");
            Open("周六见");
            Do("tap 评论");
            // An empty comment is stopped with a message before any request is made, which is why
            // the store has no comments afterwards.
            Assert.Contains("message: 请输入评论", Do("tap 发送"));          // the code's own check: nothing is sent
            Assert.Empty(S.Comments);
            Do("tap 评论");
            Do("type tbContent 好的");
            // With cbFirst checked, one send both stores the comment and makes a repost with the
            // same text, as the two Single assertions check.
            Do("tap cbFirst");
            Do("tap 发送");
            Assert.Contains("发送成功", Do("show"));
            var alice = S.ByName("alice").Id;
            Assert.Single(S.Comments, c => c.Uid == alice && c.StatusId == s.Id && c.Text == "好的");
            Assert.Single(S.Live, x => x.Uid == alice && x.RepostOf == s.Id && x.Text == "好的");
            Do("select displayPivot 1");
            Assert.Contains("Alice | 好的", Do("show"));
        }

        [Fact] // 16
        public void RepostsWithTheCommentOptions()
        {
            var original = Seed("alice", "颐和园");
            var repost = Post("dave", "一起去", repostOf: original);
            SignIn("bob");
            Open("一起去");
            Do("tap 转发");
            // Reposting a repost pre-fills the box with //@ followed by the reposter's name and
            // text.
            Assert.Contains("textbox \"//@Dave:一起去\"", Do("show"));
            Do("tap cbFirst");
            Do("tap cbCommentOriginal");
            Do("tap 发送");
            var bob = S.ByName("bob").Id;
            // The new repost points at Dave's repost and has Alice's status as its root; the two
            // checked boxes add one comment on each of those statuses.
            Assert.Single(S.Live, x => x.Uid == bob && x.RepostOf == repost.Id && x.Root == original.Id);
            Assert.Single(S.Comments, c => c.Uid == bob && c.StatusId == repost.Id);
            Assert.Single(S.Comments, c => c.Uid == bob && c.StatusId == original.Id);
            Do("select displayPivot 2");
            Assert.Contains("[0] Bob | //@Dave:一起去", Do("show"));
        }

        [Fact] // 17
        public void RepliesToAComment()
        {
            var s = Seed("alice", "颐和园");
            var c = Comment("bob", s, "我去");
            SignIn("alice");
            Open("颐和园");
            Do("select displayPivot 1");
            // Holding a comment opens its context menu, and the 回复评论 entry pre-fills the box with
            // 回复@ and the comment author's name.
            Do("hold commentList 0");
            Do("menu 回复评论");
            Assert.Contains("textbox \"回复@Bob:\"", Do("show"));
            Do("type tbContent 回复@Bob:好的");
            Do("tap 发送");
            Assert.Single(S.Comments, x => x.ReplyTo == c.Id && x.Uid == S.ByName("alice").Id && x.Text == "回复@Bob:好的");
        }

        [Fact] // 18
        public void DeletesMyComment()
        {
            var s = Seed("bob", "周六见");
            Comment("alice", s, "我的评论");
            SignIn("alice");
            Open("周六见");
            Do("select displayPivot 1");
            // The delete entry appears because Alice wrote this comment.
            Assert.Contains("删除评论", Do("hold commentList 0"));
            Do("menu 删除评论");
            Assert.Contains("(0 items)", Do("show"));
            Assert.Empty(S.Comments);
        }

        [Fact] // 19
        public void CopiesAndShares()
        {
            Seed("bob", "周六见");
            SignIn("alice");
            Open("周六见");
            Assert.Contains("task: SmsCompose Body=好的 @Alice 周六见 #晴天#", Do("tap 站内消息"));
            Assert.Contains("task: EmailCompose Subject=微博分享 来自Lumo WindowsPhone Body=好的 @Alice 周六见 #晴天#", Do("tap 邮箱"));
            Do("hold detailStatus");
            Assert.Contains("clipboard: 好的 @Alice 周六见 #晴天#", Do("menu 复制微博"));
        }

        [Fact] // 20
        public void FavouritesAndUnfavourites()
        {
            var s = Seed("bob", "周六见");
            Post("dave", "转发一下", repostOf: s);
            SignIn("alice");
            Open("周六见");
            Do("tap 我的收藏");
            // Favouriting switches the app bar button to its opposite, and the server store
            // records Alice's favourite.
            Assert.Contains("appbar button: 取消收藏", Do("show"));
            Assert.Contains(S.Favorites, f => f.StatusId == s.Id && f.Uid == S.ByName("alice").Id);
            Do("tap 取消收藏");
            Assert.Contains("appbar button: 我的收藏", Do("show"));
            Assert.Empty(S.Favorites);
            Do("tap 我的收藏");
            Do("select displayPivot 2");
            // The favourite state belongs to each status, so Dave's repost opens with the
            // favourite button offered again.
            Do("select repostList 0");                                       // dave's repost is no favourite
            Assert.Contains("appbar button: 我的收藏", Do("show"));
        }

        [Fact] // 21
        public void DeletesMyStatus()
        {
            var s = Seed("alice", "颐和园");
            SignIn("alice");
            Open("颐和园");
            Do("tap 删除");
            // Deleting a status returns to MainPage, and on the server the status is only marked
            // Deleted.
            Assert.Equal("MainPage", _phone.Page.GetType().Name);
            Assert.True(s.Deleted);
        }

        [Fact] // 22
        public void FollowsTheLinksInTheText()
        {
            Post("bob", "@Alice @路人甲 看 #晴天# http://bob.example/a");
            SignIn("alice");
            Open("http://bob.example/a");
            Do("tap @Alice");
            Assert.Equal("UserDetailsPage", _phone.Page.GetType().Name);
            // The user's name is read from screen_name, falling back to name when screen_name is
            // null.
            Assert.Equal("Alice", App.ViewModel.StackRawUser.Peek().screen_name ?? App.ViewModel.StackRawUser.Peek().name);
            Do("back");
            Do("tap @路人甲");                                                  // no such user: the lookup fails, back still works
            Do("back");
            // "StatusDetaiPage" is compared as the class name stands.
            Assert.Equal("StatusDetaiPage", _phone.Page.GetType().Name);
            Do("tap #晴天#");
            Assert.Contains("/Pages/SearchPage.xaml?Mode=2&Qkey=晴天", Do("show"));
            Do("back");
            Assert.Contains("task: WebBrowser Uri=http://bob.example/a", Do("tap http://bob.example/a"));
        }

        // ------------------------------------------------------------------ rules

        [Fact]
        public void SplitsTheTextIntoNamesTopicsLinksAndEmoticons()
        {
            // The post has no link tag in its Source, so the detail page should show that source
            // text unchanged.
            Post("bob", "hi @Carol_1 #话题 @Bob 和 @Dave 一# [哈哈] [不存在] http://a.example/x 完").Source = "手机";
            SignIn("alice");
            Open("[哈哈]");
            Assert.Equal("手机", Detail.StatusSource);   // a source with no link tag is shown as it is
            // Each inline is mapped to a marker: a hyperlink becomes <text>, an emoticon image
            // becomes {its URI}, and a plain run becomes its text.
            var parts = Detail.StatusText_par.Inlines.Select(i => i switch
            {
                Hyperlink h => "<" + ((Run)h.Inlines[0]).Text + ">",
                InlineUIContainer u => "{" + ((System.Windows.Media.Imaging.BitmapImage)((Image)u.Child).Source).UriSource + "}",
                Run r => r.Text,
                _ => "?",
            });
            // The expected string shows the splitting rules: a topic runs from one # to the next
            // and takes the names inside it along, a known emoticon becomes an image, and an
            // unknown bracket becomes a link.
            Assert.Equal("hi |<@Carol_1>| |<#话题 @Bob 和 @Dave 一#>| |{/CaldeVia;component/Emotion/哈哈.png}| |<[不存在]>| |<http://a.example/x>| 完", string.Join("|", parts));
        }

        [Fact]
        public void CommentOriFollowsTheTwoCheckBoxes()
        {
            var original = Seed("alice", "颐和园");
            var repost = Post("dave", "一起去", repostOf: original);
            SignIn("bob");
            var json = S.StatusJson(repost, S.ByName("bob"));
            var bob = S.ByName("bob").Id;
            // Each tuple gives the two box states and the expected number of comments: first adds
            // a comment on the repost, and ori adds a comment on the original.
            foreach (var (first, ori, onRepost, onOriginal) in new[] { (false, false, 0, 0), (true, false, 1, 0), (false, true, 0, 1), (true, true, 1, 1) })
            {
                // Comments are cleared at the start of every round, so each round's counts cover
                // only its own send.
                S.Comments.Clear();
                // The work is queued on the UI dispatcher, and RunUntilIdle then drains it along
                // with the requests it starts before the assertions run.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // The repost's JSON, as Bob sees it, is pushed onto the status stack before
                    // the view model is built and the message is sent.
                    App.ViewModel.StackRawStatus.Push(new RawStatus(json, ""));
                    var send = new dratania.APIs.PostStringAPI(null, r => { }, "https://api.weibo.com/2/statuses/repost.json");
                    var vm = new dratania.ViewModels.CommentsNRepostViewModel();
                    vm.Init("status", "repost", new dratania.ViewModels.CommentNRepostTranslate(null, send, null));
                    vm.SendMSG("转", first, ori);
                });
                _phone.RunUntilIdle();
                Assert.Equal(onRepost, S.Comments.Count(c => c.Uid == bob && c.StatusId == repost.Id));
                Assert.Equal(onOriginal, S.Comments.Count(c => c.Uid == bob && c.StatusId == original.Id));
            }
            // All four rounds make a repost whatever the boxes say, so four reposts by Bob exist
            // at the end.
            Assert.Equal(4, S.Live.Count(x => x.Uid == bob && x.RepostOf == repost.Id));
        }

        [Fact]
        public void OnlyMyCommentsOrCommentsOnMyStatusCanBeDeleted()
        {
            var mine = Seed("alice", "颐和园");
            var bobs = Seed("bob", "周六见");
            Comment("carol", mine, "carol 在我的微博下");
            Comment("carol", bobs, "carol 在 bob 的微博下");
            Comment("alice", bobs, "我在 bob 的微博下");
            SignIn("alice");
            // The app bar delete entry appears only on a status of Alice's own.
            Assert.Contains("appbar menu: 删除", Open("颐和园"));
            Do("select displayPivot 1");
            // Carol's comment on Alice's own status can be deleted, so all three menu entries
            // appear.
            Assert.Equal("context menu: 删除评论 | 复制评论 | 回复评论", Do("hold commentList 0").Trim());
            // The first back closes the menu and the second leaves the detail page for the
            // timeline.
            Do("back");                                                     // closes the menu
            Do("back");
            Assert.DoesNotContain("appbar menu: 删除", Open("周六见"));
            Do("select displayPivot 1");
            Assert.Contains("[0] Alice | 我在 bob 的微博下", Do("show"));
            Assert.Equal("context menu: 删除评论 | 复制评论 | 回复评论", Do("hold commentList 0").Trim());
            Do("back");
            // Carol's comment on Bob's status offers only copy and reply, while Alice's own
            // comment at index 0 above also offered delete.
            Assert.Equal("context menu: 复制评论 | 回复评论", Do("hold commentList 1").Trim());
        }
    }
}
