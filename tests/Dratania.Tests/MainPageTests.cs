// MainPage and its view model (App.ViewModel): the home timeline, its filters and groups, the message
// tabs, unread badges, the long-press menu, the sends NewStatusPage hands over, the banner list and the
// page's own keys and taps, played through the phone host (stubs/PhoneHost) in-process against the
// in-process stand-in server, each on a clean isolated store; the other seed users act through the
// server's own endpoints.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;
using dratania;
using dratania.APIs;
using dratania.Models;
using dratania.Models.ElnonixData;
using dratania.Models.NetWorker;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Server;
using Xunit;

namespace Dratania.Tests
{
    /// <summary>
    /// Runs in the same "App" collection as the compose tests. It has no constructor sign-in: each
    /// test first sets up server data through other seed users, then calls SignIn, so the first
    /// load already sees that data.
    /// </summary>
    [Collection("App")]
    public class MainPageTests : HostTest
    {
        /// <summary>
        /// Posts as the named user through the server's update endpoint and returns the new
        /// status's idstr. The text is escaped so that '#', '@', spaces and Chinese survive the
        /// form body.
        /// </summary>
        string Say(string name, string text) => (string)As(name, "/2/statuses/update.json", "status=" + Uri.EscapeDataString(text))["idstr"];

        // ---- job 4: home timeline, newer and older by pull, refresh button ----------------------------

        [Fact]
        public void HomeTimelineShowsAfterSignInAndPullsNewerAndOlderAndRefreshes()
        {
            // 41 new statuses are posted on top of the 5 seed statuses the home timeline shows.
            for (int i = 1; i <= 41; i++) Say("bob", "第" + i + "条");
            SignIn("alice");
            string screen = _phone.Do("show");
            // The first page holds the 40 newest: bob's 41st down to his 2nd.
            Assert.Contains("TimeLineList list (40 items)", screen);   // count = RefreshCount (40)
            Assert.Contains("[0] Bob | @Bob:第41条", screen);

            _phone.Do("pull TimeLineList bottom");
            screen = _phone.Do("show");
            // Pulling at the bottom loads the rest: bob's first status plus the 5 seed ones makes
            // 6, for 46 in all.
            Assert.Contains("TimeLineList list (46 items)", screen);   // the 6 older ones, none twice
            // The last row is the oldest seed status.
            Assert.Contains("[45] Alice | @Alice:早上好，今天是 #晴天# ！", screen);

            Say("bob", "拉一下就有");
            _phone.Do("pull TimeLineList top");
            Assert.Contains("[0] Bob | @Bob:拉一下就有", _phone.Do("show"));
            Say("carol", "刷新就有");
            _phone.Do("tap 刷新");
            screen = _phone.Do("show");
            // 46, plus one from the pull at the top, plus one from the refresh, gives 48.
            Assert.Contains("TimeLineList list (48 items)", screen);
            Assert.Contains("[0] Carol | @Carol:刷新就有", screen);
        }

        /// <summary>A reply handled before the cached statuses reach the list still puts the newer ones above them.</summary>
        [Fact]
        public void NewerStatusesGoAboveTheCachedOnesEvenWhenTheReplyComesFirst()
        {
            SignIn("alice");
            Say("bob", "比缓存新");
            var vm = App.ViewModel;
            // The list is cleared first, so only this LoadData call can fill it.
            vm.FriendsTimeline.Statuses.Clear();
            vm.LoadData();   // the cached statuses wait on the UI thread (this one), the request goes out
            // The fresh reply is saved under this per-account key, so finding the new text here
            // shows the reply has already been handled.
            string key = FileHelper.MY_TIMELINE_CONTENT_ALL_SETTING + App.Accounts.CurrentUser.Uid;
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (!(FileHelper.LoadSetting(key) as string ?? "").Contains("比缓存新") && waited.Elapsed < _phone.Timeout) System.Threading.Thread.Sleep(10);
            // Runs the queued cache load after the reply, which is the order this test needs.
            _phone.RunUntilIdle();
            string screen = _phone.Do("show");
            // 5 seed statuses plus the new one; the cached copies are not added a second time, and
            // the newer status stays on top.
            Assert.Contains("TimeLineList list (6 items)", screen);
            Assert.Contains("[0] Bob | @Bob:比缓存新", screen);
        }

        [Fact]
        public void RestartShowsTheCachedTimelineFirst()
        {
            SignIn("alice");
            string before = _phone.Do("show");
            Assert.Contains("TimeLineList list (5 items)", before);
            _phone.Do("quit");
            _phone.Dispose();
            // Stopping the server leaves nothing to answer requests.
            _server.Stop();   // the service is gone: only the cache can fill the list
            try
            {
                // The restarted app is pointed at the same address, where nothing answers any
                // more.
                Environment.SetEnvironmentVariable("DRATANIA_SERVER", _server.BaseUrl);
                // The new phone reuses the same store folder, so the saved timeline cache carries
                // over.
                _phone = new Phone(new StringWriter(), _store);
                _phone.Start();
                string after = _phone.Do("show");
                Assert.Contains("TimeLineList list (5 items)", after);
                Assert.Contains("[0] Bob | @Bob:好的 @Alice 周六见 #晴天#", after);
            }
            finally { Environment.SetEnvironmentVariable("DRATANIA_SERVER", null); }
        }

        // ---- job 5: all / original / picture / music / video --------------------------------------------

        [Fact]
        public void FilterShowsOriginalsAndPictures()
        {
            SignIn("alice");
            _phone.Do("hold TimeLineList 0");
            // Reposting the first status adds an item that is not original.
            _phone.Do("menu 转发");
            _phone.Do("tap 发送");
            _phone.Do("tap 相机");
            string photo = Path.Combine(_store, "photo.jpg");
            // Uses the server's own blank JPEG, so the chosen picture is one the server can store.
            File.WriteAllBytes(photo, _server.Store.BlankJpeg);
            _phone.Do("photo " + photo);
            _phone.Do("type tbContent 带图的");
            _phone.Do("tap 发送");
            _phone.Do("tap 刷新");
            // 5 seed statuses plus the repost plus the picture status make 7.
            Assert.Contains("TimeLineList list (7 items)", _phone.Do("show"));

            _phone.Do("tap 我的群组");
            _phone.Do("tap 图片");
            string screen = _phone.Do("show");
            Assert.Contains("TimeLineList list (1 items)", screen);
            Assert.Contains("[0] Alice | @Alice:带图的", screen);
            _phone.Do("tap 我的群组");
            _phone.Do("tap 原创");
            screen = _phone.Do("show");
            // Leaving out the repost, 7 becomes 6.
            Assert.Contains("TimeLineList list (6 items)", screen);   // without the repost
            Assert.DoesNotContain("转发微博", screen);
            _phone.Do("tap 我的群组");
            _phone.Do("tap 视频");
            Assert.Contains("TimeLineList list (0 items)", _phone.Do("show"));
            _phone.Do("tap 我的群组");
            _phone.Do("tap 全部");
            Assert.Contains("TimeLineList list (7 items)", _phone.Do("show"));
        }

        // ---- job 6: friend groups and the mutual-follow timeline -----------------------------------------

        [Fact]
        public void GroupsShowTheirMembersAndMutualFollowsLeaveOutOneWayFollows()
        {
            // Alice follows dave but dave does not follow her back, so his status is on her home
            // timeline but must stay out of the mutual-follow view.
            As("alice", "/2/friendships/create.json", "uid=" + Uid("dave"));   // dave does not follow alice
            SignIn("alice");
            Assert.Contains("Dave | @Dave:成都下雨了", _phone.Do("show"));
            _phone.Do("tap 我的群组");
            string screen = _phone.Do("show");
            // The named groups follow the fixed entries at the start of the list.
            Assert.Contains("[2] 同学", screen);
            Assert.Contains("[3] 同事", screen);

            _phone.Do("tap 同学");
            screen = _phone.Do("show");
            // Only bob is in this group, and the seed gives him two statuses.
            Assert.Contains("TimeLineList list (2 items)", screen);   // bob's two
            _phone.Do("tap 我的群组");
            _phone.Do("tap 双向关注");
            screen = _phone.Do("show");
            Assert.Contains("TimeLineList list (5 items)", screen);
            Assert.DoesNotContain("成都下雨了", screen);
        }

        // ---- jobs 7, 8, 10: @me, comments to me, private-message users -------------------------------

        [Fact]
        public void MessageTabsListMentionsCommentsAndConversations()
        {
            Say("bob", "@Alice 看这里");
            var alices = _server.Store.Statuses.First(s => s.Uid == Uid("alice"));
            As("bob", "/2/comments/create.json", "id=" + alices.Id + "&comment=" + Uri.EscapeDataString("拍得好"));
            As("carol", "/2/direct_messages/new.json", "uid=" + Uid("alice") + "&text=" + Uri.EscapeDataString("一起吃早茶"));
            SignIn("alice");

            _phone.Do("select _pivot 1");
            string screen = _phone.Do("show");
            // Two mentions: the new one and the seed status of bob's that already mentions her.
            Assert.Contains("MentionList list (2 items)", screen);
            Assert.Contains("[0] Bob | @Bob:@Alice 看这里", screen);
            _phone.Do("tap 评论");
            Assert.Contains("[0] Bob | 回复 | 拍得好", _phone.Do("show"));
            _phone.Do("tap 私信");
            Assert.Contains("[0] Carol | 一起吃早茶", _phone.Do("show"));
            // Choosing a conversation opens the private-message page.
            _phone.Do("select DirectList 0");
            Assert.StartsWith("page: DirectMessagePage", _phone.Do("show"));
        }

        // ---- job 9: unread badges and the jump to them -------------------------------------------------

        [Fact]
        public void UnreadBadgesShowAndTheNoticeJumpsToTheNews()
        {
            var alices = _server.Store.Statuses.First(s => s.Uid == Uid("alice"));
            As("bob", "/2/comments/create.json", "id=" + alices.Id + "&comment=" + Uri.EscapeDataString("不错"));
            As("dave", "/2/friendships/create.json", "uid=" + Uid("alice"));
            SignIn("alice");
            // Only the seed mention counts here; the comment and the new follower are counted
            // separately.
            Assert.Equal("1", App.ViewModel.NotifyCount.mention_status);   // bob's seed status mentions her
            string screen = _phone.Do("show");
            Assert.Contains("button \"新消息\"", screen);
            Assert.Contains("button \"新粉丝\"", screen);

            // The notice opens the mentions tab first, because the mention count is unread.
            _phone.Do("tap 新消息");
            screen = _phone.Do("show");
            Assert.Contains("MentionList list (1 items)", screen);   // mentions come first
            Assert.DoesNotContain("mentionUnreadCount", screen);
            Assert.Contains("cmtUnreadCount InfoBoard \"1\"", screen);
            // Reading the mentions resets the server's unread mention count to 0, while the
            // comment badge still shows 1.
            lock (_server.Store) Assert.Equal(0, _server.Store.UnreadOf(Uid("alice"), "mention_status"));

            _phone.Do("select _pivot 0");
            Assert.Contains("button \"新消息\"", _phone.Do("show"));   // the new counts still hold the comment
            // The new-follower button opens the current user's followers list.
            _phone.Do("tap 新粉丝");
            Assert.StartsWith("page: CurrentUser /Pages/CurrentUser.xaml?Index=followers", _phone.Do("show"));
            _phone.Do("back");
            As("dave", "/2/friendships/destroy.json", "uid=" + Uid("alice"));
            // Unfollowing and following again makes dave a new follower, and the refresh reads the
            // counts again, so the badge returns.
            As("dave", "/2/friendships/create.json", "uid=" + Uid("alice"));   // a new follower again
            _phone.Do("tap 刷新");
            Assert.Contains("button \"新粉丝\"", _phone.Do("show"));
        }

        // ---- job 20 and the menu's repost/comment entries --------------------------------------------------

        [Fact]
        public void LongPressMenuFavouritesRepostsAndComments()
        {
            SignIn("alice");
            _phone.Do("hold TimeLineList 0");
            // The same menu entry toggles: first it adds the favourite, the second time it removes
            // it.
            _phone.Do("menu 收藏");
            Assert.Contains("timelineMSG ToastPrompt \"收藏成功\"", _phone.Do("show"));
            lock (_server.Store) Assert.Single(_server.Store.Favorites);
            _phone.Do("hold TimeLineList 0");
            _phone.Do("menu 收藏");
            Assert.Contains("\"已取消收藏\"", _phone.Do("show"));
            lock (_server.Store) Assert.Empty(_server.Store.Favorites);

            // Row 1 is used so the comment and the repost target a status the favourite steps did
            // not touch.
            _phone.Do("hold TimeLineList 1");
            _phone.Do("menu 评论");
            Assert.StartsWith("page: CommentNRepost /Pages/CommentNRepost.xaml?original=status&todo=comment", _phone.Do("show"));
            _phone.Do("type tbContent 好啊");
            _phone.Do("tap 发送");
            Assert.Contains("\"评论成功!\"", _phone.Do("show"));
            _phone.Do("hold TimeLineList 1");
            _phone.Do("menu 转发");
            _phone.Do("type tbContent 转给大家");
            _phone.Do("tap 发送");
            Assert.Contains("\"转发成功!\"", _phone.Do("show"));
            lock (_server.Store)
            {
                Assert.Equal("好啊", _server.Store.Comments.Last().Text);
                Assert.Equal("转给大家", _server.Store.Statuses.Last().Text);
            }
        }

        // ---- the sending half of jobs 23, 24 (the picture is in the filter test) and 29 ------------------

        [Fact]
        public void HandedOverStatusAndFeedbackAreSentAndReported()
        {
            SignIn("bob");
            _phone.Do("tap 写微博");
            _phone.Do("type tbContent 新的一天");
            _phone.Do("tap 发送");
            // The compose page hands the send to the main page, which reports it with a toast.
            Assert.Contains("timelineMSG ToastPrompt \"发送成功\"", _phone.Do("show"));
            _phone.Do("tap 刷新");
            Assert.Contains("[0] Bob | @Bob:新的一天", _phone.Do("show"));

            _phone.Do("tap 写微博");
            // Nothing is checked on the phone; the server refuses the empty text and the page
            // shows the server's reason.
            _phone.Do("tap 发送");   // empty: the service refuses, the page shows why
            Assert.Contains("timelineMSG ToastPrompt \"内容为空\"", _phone.Do("show"));

            _phone.Do("tap 反馈");
            _phone.Do("type tbContent 很好用");
            _phone.Do("tap 发送");
            Assert.Contains("\"反馈已发送,谢谢!\"", _phone.Do("show"));
            // The feedback text is sent as part of the desc field of the only feedback entry.
            lock (_server.Store) Assert.Contains("很好用", _server.Store.Feedback.Single()["desc"]);
        }

        // ---- job 40: banner ads --------------------------------------------------------------------------

        [Fact]
        public void MoreTabListsTheBanners()
        {
            SignIn("carol");
            _phone.Do("select _pivot 3");
            // The more tab lists the banners the server returns, first one first.
            Assert.Contains("[0] Elnonix 微博客户端", _phone.Do("show"));
        }

        // ---- job 41: back key, and the taps that open the other pages -----------------------------------

        [Fact]
        public void BackGoesToTheFirstTabThenAsksBeforeLeaving()
        {
            SignIn("alice");
            _phone.Do("select _pivot 2");
            // Back on another tab returns to the first tab instead of leaving.
            _phone.Do("back");
            Assert.Contains("_pivot pivot: *", _phone.Do("show"));
            // Answers holds the reply to the next prompt: cancel keeps the app running.
            _phone.Answers.Enqueue("cancel");
            Assert.Contains("确定要退出吗?", _phone.Do("back"));
            Assert.False(_phone.Exited);
            _phone.Answers.Enqueue("ok");
            _phone.Do("back");
            Assert.True(_phone.Exited);
        }

        [Fact]
        public void HeaderTapsScrollTheListsToTheTop()
        {
            // Twenty extra mentions make both the timeline and the mentions list long enough to
            // scroll.
            for (int i = 1; i <= 20; i++) Say("bob", "@Alice 第" + i + "条");
            SignIn("alice");
            _phone.Do("scroll TimeLineList 600");
            Assert.Contains(" offset ", _phone.Do("show"));
            // Tapping a tab header scrolls its list back to the top, so the offset disappears.
            _phone.Do("tap 会员中心");
            Assert.DoesNotContain("offset", _phone.Do("show"));

            _phone.Do("select _pivot 1");
            _phone.Do("scroll MentionList 600");
            Assert.Contains(" offset ", _phone.Do("show"));
            _phone.Do("tap 消息");
            Assert.DoesNotContain("offset", _phone.Do("show"));
        }

        [Fact]
        public void TapsOpenTheirPages()
        {
            SignIn("alice");
            // Runs the commands, checks which page opened, then goes back so the next check starts
            // from the main page.
            void Opens(string page, params string[] commands)
            {
                foreach (var c in commands) _phone.Do(c);
                Assert.StartsWith("page: " + page, _phone.Do("show"));
                _phone.Do("back");
            }
            Opens("StatusDetaiPage", "select TimeLineList 0");
            Opens("UserDetailsPage", "tap Bob");
            Opens("NewStatusPage", "tap 写微博");
            Opens("SearchPage /Pages/SearchPage.xaml?Mode=0", "tap 搜索");
            // The profile and draft buttons sit on other tabs, so a tab is selected first; back
            // keeps that tab, so the favourites and settings taps that follow need no reselection.
            Opens("ShowCurrentUserDetailsPage", "select _pivot 2", "tap 我的资料");
            Opens("CurrentUser /Pages/CurrentUser.xaml?Index=favorite", "tap 收藏");
            Opens("DraftPage", "select _pivot 3", "tap 草稿箱");
            Opens("SettingPage", "tap 设置");
            Opens("ChannelPage", "tap 频道");
            Opens("ThemeManagePage", "tap 主题");
        }

        // ---- the rules the jobs rest on -----------------------------------------------------------------

        static HttpWorkerResponse Reply(JToken json) => new HttpWorkerResponse { RawBytes = Encoding.UTF8.GetBytes(json.ToString()) };

        [Fact]
        public void PagingIdsFollowTheNewestAndOldestOfEachPage()
        {
            // Only DataParse and the paging ids are used here, so the first two constructor
            // arguments are null.
            var api = new StatusAPI(null, null, "https://api.weibo.com/2/statuses/friends_timeline.json");
            api.isLast = true;
            api.DataParse(Reply(new JObject { ["statuses"] = new JArray(new JObject { ["id"] = 30 }, new JObject { ["id"] = 20 }) }));
            // With isLast set, LastID takes the newest id, 30, and EarlierID the oldest minus one:
            // 20 - 1 = 19.
            Assert.Equal(("30", "19"), (api.LastID, api.EarlierID));
            api.isLast = false;
            api.DataParse(Reply(new JObject { ["statuses"] = new JArray(new JObject { ["id"] = 12 }) }));
            // With isLast cleared, only EarlierID moves: 12 - 1 = 11, while LastID stays 30.
            Assert.Equal(("30", "11"), (api.LastID, api.EarlierID));
            api.Reset_Feature("2");
            // Reset_Feature zeroes both ids and stores its argument as the Key.
            Assert.Equal(("0", "0", "2"), (api.LastID, api.EarlierID, api.Key));
        }

        [Fact]
        public void TheCacheKeepsTheNewestTwentyAndRestoresTheAnchors()
        {
            SignIn("alice");
            // A complete status from the server is used so that every field the cache reads back
            // is present.
            JObject one = _server.Store.StatusJson(_server.Store.Live.First(), null);
            // 25 copies with ids 99 down to 75, newest first.
            var page = new JArray(Enumerable.Range(1, 25).Select(i => { var s = (JObject)one.DeepClone(); s["id"] = 100 - i; s["idstr"] = (100 - i).ToString(); return s; }));
            var api = new StatusAPI(null, null, "https://api.weibo.com/2/statuses/friends_timeline.json") { isLast = true };
            api.DataParse(Reply(new JObject { ["statuses"] = page }));
            api.SaveStatusesToSetting("cache-test");

            var again = new StatusAPI(null, null, "https://api.weibo.com/2/statuses/friends_timeline.json");
            var list = new StatusesList();
            again.LoadStatusesFromSetting(list, "cache-test");
            // Loading from the cache fills the list through queued work, which runs here.
            _phone.RunUntilIdle();
            // Only the newest twenty, 99 to 80, are kept: LastID is 99 and EarlierID is 80 - 1 =
            // 79.
            Assert.Equal(("99", "79"), (again.LastID, again.EarlierID));   // the newest twenty: 99..80
            Assert.Equal(20, list.Statuses.Count);
            Assert.Equal("99", list.Statuses[0].id);
        }

        [Fact]
        public void UnreadCountsParseFromTheServiceNumbers()
        {
            var count = JObject.Parse("{\"status\":0,\"follower\":3,\"cmt\":2,\"dm\":1,\"mention_status\":4,\"mention_cmt\":0}").ToObject<NotifyCount>();
            Assert.Equal(("3", "2", "1", "4"), (count.follower, count.cmt, count.dm, count.mention_status));
            // message adds cmt, dm, mention_status and mention_cmt: 2 + 1 + 4 + 0 = 7; the
            // follower count is not part of it.
            Assert.Equal("7", count.message);
        }
    }
}
