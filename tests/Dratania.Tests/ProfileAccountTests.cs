// Profiles and follows, my lists, my profile (avatar, edit) and accounts, played through the phone host
// (stubs/PhoneHost) in-process against the in-process stand-in server, each on a clean isolated store.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using dratania;
using dratania.APIs;
using dratania.Converters;
using dratania.Models;
using dratania.Models.NetWorker;
using PhoneHost;
using Server;
using Xunit;

namespace Dratania.Tests
{
    [Collection("App")]
    public class ProfileAccountTests : HostTest
    {
        /// <summary>
        /// Looks a seed user up by sign-in name in the server's store. Callers that read or change
        /// the user's fields wrap the call in lock (_server.Store).
        /// </summary>
        User Seed(string name) => _server.Store.ByName(name);

        /// <summary>Adds <paramref name="count"/> new users who follow <paramref name="whom"/>.</summary>
        void AddFans(string whom, int count)
        {
            // One lock covers the whole batch, so each new user and its follow pair are added
            // together with respect to any other code that locks the store.
            lock (_server.Store)
                for (int i = 0; i < count; i++)
                {
                    // The ids start at 2000001 and the names count up from fan0. With count 13,
                    // the last fan is fan12 with id 2000013.
                    var u = new User { Id = 2000001 + i, Name = "fan" + i, Password = "x", ScreenName = "Fan" + i, Gender = "m", Province = "1", City = "1",
                        Location = "", Description = "", Url = "", VerifiedReason = "", Created = DateTimeOffset.Now };
                    _server.Store.Users.Add(u);
                    // The pair is (follower id, followed id). IsFollowing is later asked in the
                    // same order, alice then bob.
                    _server.Store.Follows.Add((u.Id, Seed(whom).Id));
                }
        }

        // ---- job 32: a user's profile from a status: statuses, following, followers (paged), follow/unfollow ----

        [Fact]
        public void ProfileFromAStatusShowsListsPagesFollowersAndFollowsAndUnfollows()
        {
            // Bob's list ends at 15 followers after paging, with Alice last. So the 13 new fans
            // sit alongside two seeded followers, alice and dave.
            AddFans("bob", 13);
            // The Url is set before sign-in, so the profile loaded later already carries the
            // address without a scheme.
            lock (_server.Store) Seed("dave").Url = "dave.example";
            SignIn("alice");
            _phone.Do("tap Bob");                      // the author of the first status
            string screen = _phone.Do("show");
            Assert.StartsWith("page: UserDetailsPage", screen);
            Assert.Contains("text \"Bob\"", screen);
            Assert.Contains("button \"取消关注\"", screen);   // alice follows bob

            // The pivot indexes on UserDetailsPage, as the asserts after each select show, are: 0
            // profile, 1 following, 2 followers, 3 statuses.
            _phone.Do("select _pivot 3");
            Assert.Contains("statusList list (2 items)", _phone.Do("show"));
            _phone.Do("select _pivot 1");
            screen = _phone.Do("show");
            Assert.Contains("friendsList list (2 items)", screen);
            Assert.Contains("[0] Dave", screen);
            _phone.Do("select _pivot 2");
            // The first followers page holds 12 of bob's 15. Pulling the list bottom asks for the
            // next cursor page, which appends the last 3, so Alice ends up at index 14.
            Assert.Contains("followersList list (12 items)", _phone.Do("show"));
            _phone.Do("pull followersList bottom");
            screen = _phone.Do("show");
            Assert.Contains("followersList list (15 items)", screen);
            Assert.Contains("[14] Alice", screen);

            _phone.Do("select _pivot 0");
            // Tapping the button flips its text and also sends the request. The store checks show
            // the follow pair is really removed, then added back.
            _phone.Do("tap 取消关注");
            Assert.Contains("button \"关注\"", _phone.Do("show"));
            lock (_server.Store) Assert.False(_server.Store.IsFollowing(Seed("alice").Id, Seed("bob").Id));
            _phone.Do("tap 关注");
            Assert.Contains("button \"取消关注\"", _phone.Do("show"));
            lock (_server.Store) Assert.True(_server.Store.IsFollowing(Seed("alice").Id, Seed("bob").Id));

            _phone.Do("select _pivot 2");
            _phone.Do("tap Dave");                      // a follower opens in place
            screen = _phone.Do("show");
            Assert.Contains("*资料", screen);
            Assert.Contains("text \"男 四川 成都\"", screen);
            Assert.Contains("task: WebBrowser Uri=http://dave.example", _phone.Do("tap dave.example"));   // a blog address without http://
        }

        // ---- job 33: my following, followers, favourites and statuses; open one, unfavourite, delete ------------

        [Fact]
        public void MyListsOpenAStatusRemoveAFavouriteAndDeleteAStatus()
        {
            SignIn("alice");
            // Favouriting the first timeline status gives the favourites pivot exactly one item to
            // remove later.
            _phone.Do("hold TimeLineList 0");
            _phone.Do("menu 收藏");                    // bob's "好的 @Alice 周六见"
            // On the main page, pivot 2 holds the 关注 entry. It opens CurrentUser with
            // Index=friends, as the next assert shows.
            _phone.Do("select _pivot 2");
            _phone.Do("tap 关注");
            string screen = _phone.Do("show");
            Assert.StartsWith("page: CurrentUser /Pages/CurrentUser.xaml?Index=friends", screen);
            Assert.Contains("friendsList list (2 items)", screen);
            _phone.Do("select _pivot 1");
            Assert.Contains("followersList list (2 items)", _phone.Do("show"));
            _phone.Do("tap Carol");
            Assert.Contains("text \"女 广东 广州\"", _phone.Do("show"));   // a follower's profile
            _phone.Do("back");

            // Pivot 2 of CurrentUser is the favourites list. It holds only the status favourited
            // from the timeline above.
            _phone.Do("select _pivot 2");
            Assert.Contains("[0] Bob | @Bob:好的 @Alice 周六见 #晴天#", _phone.Do("show"));
            _phone.Do("hold favoritesList 0");
            _phone.Do("menu 取消收藏");
            screen = _phone.Do("show");
            Assert.Contains("favoritesList list (0 items)", screen);
            Assert.Contains("已从我的收藏列表中删除", screen);
            // The server's favourites are empty too. So 取消收藏 sends the removal and does not just
            // drop the row from the list.
            lock (_server.Store) Assert.Empty(_server.Store.Favorites);

            // Alice starts with two statuses. Deleting the first leaves one, both in the list and
            // among the server's Live statuses.
            _phone.Do("select _pivot 3");
            _phone.Do("hold statusList 0");
            _phone.Do("menu 删除");
            screen = _phone.Do("show");
            Assert.Contains("statusList list (1 items)", screen);
            lock (_server.Store) Assert.Single(_server.Store.Live, s => s.Uid == Seed("alice").Id);
            // A plain select, unlike hold, opens the remaining status in StatusDetaiPage.
            _phone.Do("select statusList 0");
            screen = _phone.Do("show");
            Assert.StartsWith("page: StatusDetaiPage", screen);
            Assert.Contains("早上好，今天是 #晴天# ！", screen);
        }

        // ---- job 34: my profile, new avatar through the photo chooser and ClipImage, edit name and bio ------------

        [Fact]
        public void MyProfileChangesTheAvatarAndEditsNameAndDescription()
        {
            lock (_server.Store) Seed("carol").Url = "carol.example";
            SignIn("carol");
            _phone.Do("select _pivot 2");
            _phone.Do("tap 我的资料");
            string screen = _phone.Do("show");
            Assert.Contains("_userName text \"Carol\"", screen);
            Assert.Contains("describe text \"简介: 美食爱好者\"", screen);
            Assert.Contains("task: WebBrowser Uri=http://carol.example", _phone.Do("tap blogUrl"));

            // The chooser task is only announced here. The host hands it a file with the "photo"
            // command below.
            Assert.Contains("task: PhotoChooser", _phone.Do("tap 更换头像"));
            // a 900x300 photo, red, green and blue thirds; the 300x300 frame sits over the middle one until the photo moves
            string photo = Path.Combine(_store, "photo.png");
            using (var bmp = new SkiaSharp.SKBitmap(900, 300))
            {
                // Three 300-pixel vertical stripes: red over x 0–299, lime over 300–599, blue over
                // 600–899.
                for (int x = 0; x < 900; x++) for (int y = 0; y < 300; y++) bmp.SetPixel(x, y, x < 300 ? SkiaSharp.SKColors.Red : x < 600 ? SkiaSharp.SKColors.Lime : SkiaSharp.SKColors.Blue);
                File.WriteAllBytes(photo, bmp.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray());
            }
            _phone.Do("photo " + photo);
            // Dragging the image 300 pixels left moves the blue stripe (600–899) under the frame
            // that sat over 300–599. So the crop's centre pixel (150,150) should be blue.
            _phone.Do("drag imageSource -300 0");
            _phone.Do("tap ok");
            screen = _phone.Do("show");
            Assert.StartsWith("page: ShowCurrentUserDetailsPage", screen);
            Assert.Contains("头像更换完成!", screen);
            byte[] avatar;
            lock (_server.Store) avatar = Seed("carol").Avatar;
            // FF D8 is the JPEG start-of-image marker, so the upload is a JPEG even though a PNG
            // was picked.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, avatar.Take(2));
            using (var uploaded = SkiaSharp.SKBitmap.Decode(avatar))
            {
                Assert.Equal((300, 300), (uploaded.Width, uploaded.Height));
                var c = uploaded.GetPixel(150, 150);
                // Thresholds instead of an exact colour leave room for JPEG compression shifting
                // the pixel.
                Assert.True(c.Blue > 200 && c.Red < 50 && c.Green < 50, "the blue third, moved under the frame: " + c);
            }

            _phone.Do("tap 编辑资料");
            _phone.Do("type _userName Carol2");
            _phone.Do("type _describe 喜欢早茶");
            _phone.Do("tap 保存");
            screen = _phone.Do("show");
            Assert.StartsWith("page: ShowCurrentUserDetailsPage", screen);
            Assert.Contains("_userName text \"Carol2\"", screen);
            Assert.Contains("describe text \"简介: 喜欢早茶\"", screen);
            lock (_server.Store)
            {
                Assert.Equal("Carol2", Seed("carol").ScreenName);
                // Assert.Same compares references. Equal bytes from a second upload would fail it;
                // the same instance shows the avatar field was left alone.
                Assert.Same(avatar, Seed("carol").Avatar);     // not uploaded again on the way back
            }
        }

        // ---- job 3: add a second account, switch between the two, delete one ------------------------------------

        [Fact]
        public void AddSwitchAndDeleteAccountsEachWithItsOwnTimelineAndSettings()
        {
            SignIn("alice");
            _phone.Do("select _pivot 3");
            _phone.Do("tap 账号");
            // 添加账号 leads to sign-in. Bob is then signed in as a second account, and that account
            // becomes current.
            _phone.Do("tap 添加账号");
            SignIn("bob");
            Assert.Contains("Dave | @Dave:成都下雨了", _phone.Do("show"));   // bob follows dave
            _phone.Do("select _pivot 3");
            _phone.Do("tap 设置");
            // The choice is saved under a key that includes bob's uid. So alice still reads 40
            // after the switch back.
            _phone.Do("select RefreshCount 0");                               // 20 for bob only
            _phone.Do("back");

            _phone.Do("select _pivot 3");
            _phone.Do("tap 账号");
            string screen = _phone.Do("show");
            Assert.Contains("AccountList list (2 items)", screen);
            // The list order does not follow which account is current. Bob, the newer account,
            // sits at index 0 and alice at 1, which is why AccountList 1 switches to alice and
            // AccountList 0 switches back.
            Assert.Contains("[0] Bob | (当前)", screen);
            _phone.Do("select AccountList 1");
            screen = _phone.Do("show");
            Assert.StartsWith("page: MainPage", screen);
            Assert.Contains("Carol | @Carol:广州的早茶真好吃", screen);          // alice follows carol, not dave
            Assert.DoesNotContain("Dave", screen);
            // Account names are stored encoded; Account.Decode gives back the sign-in name.
            Assert.Equal("alice", Account.Decode(App.Accounts.CurrentUser.Name));
            Assert.Equal("40", App.MyTheme.RefreshCount);

            _phone.Do("select _pivot 3");
            _phone.Do("tap 账号");
            _phone.Do("select AccountList 0");
            Assert.Contains("Dave | @Dave:成都下雨了", _phone.Do("show"));
            Assert.Equal("20", App.MyTheme.RefreshCount);

            _phone.Do("select _pivot 3");
            _phone.Do("tap 账号");
            _phone.Do("hold AccountList 0");
            // Deleting the current account makes the remaining one current, so alice's timeline
            // comes back.
            _phone.Do("menu 删除账号");                                         // bob, the current one
            screen = _phone.Do("show");
            Assert.StartsWith("page: MainPage", screen);
            Assert.Contains("Carol | @Carol:广州的早茶真好吃", screen);
            // A fresh Accounts is built after ResetForRestart. The count and current user checked
            // are therefore the ones saved, not the live App.Accounts.
            IsolatedStorageSettings.ResetForRestart();
            var saved = new Accounts();
            Assert.Equal(1, saved.Count);
            Assert.Equal("alice", Account.Decode(saved.CurrentUser.Name));

            // The password changes in the store before the same name is added again.
            lock (_server.Store) Seed("alice").Password = "alice456";         // signing in again keeps the new password
            _phone.Do("select _pivot 3");
            _phone.Do("tap 账号");
            _phone.Do("tap 添加账号");
            _phone.Do("type tbName alice");
            _phone.Do("type tbPassWord alice456");
            _phone.Do("tap 登录");
            IsolatedStorageSettings.ResetForRestart();
            saved = new Accounts();
            // Adding a name that is already present replaces its entry. The count stays 1, and the
            // stored password is the new one.
            Assert.Equal(1, saved.Count);
            Assert.Equal("alice456", Account.Decode(saved.CurrentUser.PassWord));
        }

        // ---- the rules these rest on ------------------------------------------------------------------------------

        /// <summary>The follow button shows 关注 for a user not followed and 取消关注 for one followed; the view
        /// model follows on 关注 and unfollows on anything else.</summary>
        [Fact]
        public void FollowButtonTextFollowsTheFollowingFlag()
        {
            // Parameter and culture are null; only the bool decides the text.
            var c = new FriendsOnePeople();
            Assert.Equal("关注", c.Convert(false, typeof(string), null, null));
            Assert.Equal("取消关注", c.Convert(true, typeof(string), null, null));
        }

        /// <summary>User lists page by cursor: the next request starts at next_cursor, and next_cursor 0 ends the
        /// paging (Get_More sends nothing more).</summary>
        [Fact]
        public void UserListsPageByCursorAndStopAtTheEnd()
        {
            // Dave has 14 followers. A page of 12 returns 12 with MoreID "12", the next page
            // returns the last 2, and MoreID turns empty because next_cursor is 0. A third
            // Get_More then sends nothing, so the event stays unset for the 1-second wait.
            AddFans("dave", 13);                          // dave: 13 fans + bob
            SignIn("alice");
            var done = new AutoResetEvent(false);
            int got = 0;
            // The callback records the length of the reply's raw JSON array and signals the test
            // thread. Each WaitOne pairs with one reply.
            var api = new UserListAPI(null, r => { got = r.RawAsJarray.Count; done.Set(); },
                "https://api.weibo.com/2/friendships/followers.json", Seed("dave").Id.ToString());
            // The page size is given as a string; 12 makes dave's 14 followers span two pages.
            api.CountofPage = "12";
            api.Working_default();
            Assert.True(done.WaitOne(15000));
            Assert.Equal(12, got);
            Assert.Equal("12", api.MoreID);
            // RestState runs before each further request.
            api.RestState();
            api.Get_More();
            Assert.True(done.WaitOne(15000));
            Assert.Equal(2, got);
            Assert.Equal(string.Empty, api.MoreID);
            api.RestState();
            api.Get_More();
            Assert.False(done.WaitOne(1000));
        }

        /// <summary>Per-user settings are keyed by name + the current account's stored uid: switching with
        /// SetCurrentUser (plain uid) changes which keys are read, and the switch is saved.</summary>
        [Fact]
        public void SwitchingAccountsChangesThePerUserKeys()
        {
            SignIn("alice");
            // The current account's stored Uid is the suffix of its per-user setting keys.
            string aliceKey = App.Accounts.CurrentUser.Uid;
            _phone.Do("select _pivot 3");
            _phone.Do("tap 账号");
            _phone.Do("tap 添加账号");
            SignIn("bob");
            string bobKey = App.Accounts.CurrentUser.Uid;
            Assert.NotEqual(aliceKey, bobKey);
            // Writes bob's value straight under "RefreshCount" plus his key, without the settings
            // page.
            FileHelper.SaveDataToSetting("RefreshCount" + bobKey, "20");

            // SetCurrentUser takes the plain numeric id. It returns the account it made current,
            // which here is AccountsList[1], alice.
            Assert.Same(App.Accounts.AccountsList[1], App.Accounts.SetCurrentUser(Seed("alice").Id.ToString()));
            // Each switch is followed by PrivateSetting before RefreshCount is read, so the values
            // read belong to the newly current account.
            App.MyTheme.PrivateSetting();
            Assert.Equal("40", App.MyTheme.RefreshCount);
            App.Accounts.SetCurrentUser(Seed("bob").Id.ToString());
            App.MyTheme.PrivateSetting();
            Assert.Equal("20", App.MyTheme.RefreshCount);
            // The switch back to bob is saved before the restart. The reloaded Accounts then
            // reports bob's key as current.
            App.Accounts.Save();
            IsolatedStorageSettings.ResetForRestart();
            Assert.Equal(bobKey, new Accounts().CurrentUser.Uid);
        }
    }
}
