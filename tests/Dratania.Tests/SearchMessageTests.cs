// Search, topics, the @ picker and direct messages, played through the phone host (stubs/PhoneHost)
// in-process against the in-process stand-in server, each on a clean isolated store; the other seed
// users act through the server's own endpoints.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using dratania;
using dratania.APIs;
using dratania.Models;
using dratania.Models.NetWorker;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Server;
using Xunit;

namespace Dratania.Tests
{
    /// <summary>
    /// SearchMessageTests shares the "App" collection with ProfileAccountTests. xUnit runs them one
    /// at a time, which keeps the static App state from overlapping.
    /// </summary>
    [Collection("App")]
    public class SearchMessageTests : HostTest
    {
        // ---- job 30: search statuses and users, next page by pull, open a result -----------------------

        [Fact]
        public void SearchFindsStatusesPagedByPullAndUsersAndOpensResults()
        {
            // Bob posts 20 statuses containing 代码 through the server. A seeded status of his with
            // the same word is the one the pull later brings in as item 21.
            for (int i = 1; i <= 20; i++) As("bob", "/2/statuses/update.json", "status=" + Uri.EscapeDataString("写代码 第" + i + "天"));
            SignIn("alice");
            _phone.Do("tap 搜索");

            // Do returns empty output, meaning Enter on an empty box neither searches nor
            // navigates.
            Assert.Equal("", _phone.Do("key tbSearch Enter"));   // the empty box sends nothing
            _phone.Do("type tbSearch 代码");
            _phone.Do("key tbSearch Enter");
            string first = _phone.Do("show");
            Assert.Contains("StatusList list (20 items)", first);
            Assert.DoesNotContain("MentionedList", first);   // the @ picker's list stays hidden in search mode
            // The first search page holds 20. Pulling the bottom fetches the next page, which adds
            // the one seeded match.
            _phone.Do("pull StatusList bottom");
            string screen = _phone.Do("show");
            Assert.Contains("StatusList list (21 items)", screen);
            Assert.Contains("[20] Bob | @Bob:今天写了一整天代码。", screen);

            _phone.Do("select StatusList 0");
            Assert.StartsWith("page: StatusDetaiPage", _phone.Do("show"));
            // Index 0 is the newest result, 第20天, the last one posted. Opening it puts it on top
            // of StackRawStatus.
            Assert.Equal("写代码 第20天", App.ViewModel.StackRawStatus.Peek().text);

            _phone.Do("back");
            // a key with '&' is sent whole, and searching it again shows it again
            As("bob", "/2/statuses/update.json", "status=" + Uri.EscapeDataString("咖啡&茶"));
            As("bob", "/2/statuses/update.json", "status=" + Uri.EscapeDataString("咖啡加糖"));
            // Only 咖啡&茶 matches. If the key were cut at '&', 咖啡 alone would match both new
            // statuses and show 2.
            _phone.Do("type tbSearch 咖啡&茶");
            _phone.Do("key tbSearch Enter");
            Assert.Contains("StatusList list (1 items)", _phone.Do("show"));
            // Pressing Enter again with the same key still shows 1 item: the results are replaced,
            // not appended.
            _phone.Do("key tbSearch Enter");
            Assert.Contains("StatusList list (1 items)", _phone.Do("show"));
            // Pivot 1 switches the page to user search, where 程序 matches only bob.
            _phone.Do("select pivot 1");
            _phone.Do("type tbSearch 程序");
            _phone.Do("key tbSearch Enter");
            // Removing \r makes the multi-line expectation independent of line endings.
            Assert.Contains("UserList list (1 items)\n        [0] Bob", _phone.Do("show").Replace("\r", ""));
            _phone.Do("select UserList 0");
            Assert.StartsWith("page: UserDetailsPage", _phone.Do("show"));
            Assert.Equal("Bob", App.ViewModel.StackRawUser.Peek().screen_name);
        }

        // ---- job 31: browse a #topic# from the channels page and from a status ---------------------------

        [Fact]
        public void TopicOpensItsStatusesFromTheChannelsPageAndFromAStatus()
        {
            As("carol", "/2/statuses/update.json", "status=" + Uri.EscapeDataString("#热门话题# 早茶"));
            SignIn("alice");
            _phone.Do("select _pivot 3");
            _phone.Do("tap 频道");
            _phone.Do("select Channels 0");
            string screen = _phone.Do("show");
            // Channel 0 opens SearchPage in Mode=2 with the escaped topic as Qkey. That mode hides
            // the search box and puts the topic in the pivot header.
            Assert.StartsWith("page: SearchPage /Pages/SearchPage.xaml?Mode=2&Qkey=" + Uri.EscapeDataString("热门话题"), screen);
            Assert.DoesNotContain("tbSearch", screen);
            Assert.Contains("pivot pivot: *热门话题\n", screen.Replace("\r", ""));
            Assert.Contains("StatusList list (1 items)", screen);
            Assert.Contains("Carol | @Carol:#热门话题# 早茶", screen);

            _phone.Do("back");
            _phone.Do("back");
            _phone.Do("select _pivot 0");
            _phone.Do("select TimeLineList 1");   // Bob: 好的 @Alice 周六见 #晴天#, under Carol's
            // Tapping the topic link searches 晴天 without its hash marks. It finds both alice's and
            // bob's statuses carrying it.
            _phone.Do("tap #晴天#");
            screen = _phone.Do("show");
            Assert.StartsWith("page: SearchPage /Pages/SearchPage.xaml?Mode=2&Qkey=晴天", screen);
            Assert.Contains("StatusList list (2 items)", screen);
        }

        // ---- job 26: the @ picker -------------------------------------------------------------------------

        [Fact]
        public void PickerListsFollowingFiltersBySuggestionAndPinyinAndHandsThePickBack()
        {
            // Bob gets a Chinese screen name, so the pinyin filter has something to match.
            As("bob", "/2/account/profile/basic_update.json", "screen_name=" + Uri.EscapeDataString("王小明"));
            SignIn("alice");
            _phone.Do("tap 写微博");
            _phone.Do("tap @");
            _phone.Do("select pivot 1");
            string screen = _phone.Do("show").Replace("\r", "");
            // Alice's following list is Carol and bob, now shown as 王小明.
            Assert.Contains("UserList list (2 items)\n        [0] Carol\n        [1] 王小明", screen);

            _phone.Do("type tbSearch car");   // only the server's suggestion matches lower case
            // Item 0 of searchList echoes the typed text, and matching users follow it. So index 1
            // is the first real pick.
            Assert.Contains("searchList list (2 items)\n    [0] car\n    [1] Carol\n", _phone.Do("show").Replace("\r", ""));
            _phone.Do("type tbSearch wxm");   // only the pinyin initials of the following list match
            Assert.Contains("searchList list (2 items)\n    [0] wxm\n    [1] 王小明\n", _phone.Do("show").Replace("\r", ""));
            // Picking returns to NewStatusPage with "@王小明 " inserted into the text.
            _phone.Do("select searchList 1");
            screen = _phone.Do("show");
            Assert.StartsWith("page: NewStatusPage", screen);
            Assert.Contains("@王小明 ", screen);

            _phone.Do("tap @");
            // The picker keeps users already mentioned and shows them in MentionedList when it is
            // opened next.
            Assert.Contains("MentionedList list (1 items)\n        [0] 王小明", _phone.Do("show").Replace("\r", ""));
        }

        // ---- job 12: a new message to anyone through the picker ------------------------------------------

        [Fact]
        public void NewMessageGoesToThePickedUser()
        {
            SignIn("alice");
            _phone.Do("select _pivot 1");
            _phone.Do("tap 私信");
            _phone.Do("tap 新的私信");
            // As in the picker test, "car" yields [0] car and [1] Carol, so index 1 picks Carol.
            _phone.Do("type tbSearch car");
            _phone.Do("select searchList 1");
            Assert.StartsWith("page: DirectMessagePage", _phone.Do("show"));
            _phone.Do("type _tb 周末喝早茶吗");
            _phone.Do("tap 发送");
            string screen = _phone.Do("show");
            Assert.Contains("text \"Carol\"", screen);
            Assert.Contains("[0] 周末喝早茶吗", screen);
            Assert.Contains("私信发送成功!", screen);
            var sent = Assert.Single(_server.Store.Messages);
            Assert.Equal((Uid("alice"), Uid("carol"), "周末喝早茶吗"), (sent.Sender, sent.Recipient, sent.Text));

            _phone.Do("back");   // the picker is gone from the back stack
            Assert.StartsWith("page: MainPage", _phone.Do("show"));
        }

        // ---- job 11: read, send, delete one, copy one, delete the conversation ---------------------------

        [Fact]
        public void ConversationReadsSendsCopiesAndDeletes()
        {
            // Bob sends two messages before alice signs in, so the conversation at DirectList 0 is
            // bob's.
            As("bob", "/2/direct_messages/new.json", "uid=" + Uid("alice") + "&text=" + Uri.EscapeDataString("在吗"));
            As("bob", "/2/direct_messages/new.json", "uid=" + Uid("alice") + "&text=" + Uri.EscapeDataString("周六见"));
            SignIn("alice");
            _phone.Do("select _pivot 1");
            _phone.Do("tap 私信");
            _phone.Do("select DirectList 0");
            string screen = _phone.Do("show").Replace("\r", "");
            Assert.Contains("_directList list (2 items)\n    [0] 在吗\n    [1] 周六见\n", screen);   // oldest first

            _phone.Do("type _tb 好的");
            _phone.Do("tap 发送");
            Assert.Contains("[2] 好的", _phone.Do("show"));

            // 复制 puts the held message's text on the clipboard, as the host reports.
            _phone.Do("hold _directList 1");
            Assert.Contains("clipboard: 周六见", _phone.Do("menu 复制"));
            _phone.Do("hold _directList 0");
            // Deleting index 0 removes 在吗 from the list and from the server. Alice's own 好的 stays.
            _phone.Do("menu 删除");
            Assert.Contains("_directList list (2 items)\n    [0] 周六见\n    [1] 好的\n", _phone.Do("show").Replace("\r", ""));
            Assert.DoesNotContain(_server.Store.Messages, m => m.Text == "在吗");

            _phone.Do("hold _directList 0");
            // 删除全部 clears the whole conversation on the server, alice's reply included.
            _phone.Do("menu 删除全部");
            Assert.Contains("_directList list (0 items)", _phone.Do("show"));
            Assert.Empty(_server.Store.Messages);
        }

        // ---- the rules these jobs rest on ------------------------------------------------------------------

        [Fact]
        public void PinyinOfANameIsItsInitialsAndOtherCharactersStay()
        {
            // Chinese characters become their pinyin initials. Latin letters and digits stay as
            // they are, case included.
            Assert.Equal("wxm", new SimpleUser("王小明", "1", string.Empty, false).PinYin);
            Assert.Equal("Bob2", new SimpleUser("Bob2", "2", string.Empty, false).PinYin);
        }

        [Fact]
        public void MentionedUsersCacheReadsBackNewestFirst()
        {
            // InsertHeard puts each new user at the front. Serialising Users and rebuilding from
            // the JArray keeps that order and the PinYin values.
            var list = new MentionedUserList();
            list.InsertHeard(new SimpleUser("Carol", "3", string.Empty, false));
            list.InsertHeard(new SimpleUser("王小明", "2", string.Empty, false));
            var back = new MentionedUserList(JArray.Parse(JsonConvert.SerializeObject(list.Users)));
            Assert.Equal(new[] { "王小明/2/wxm", "Carol/3/Carol" }, back.Users.Select(u => u.NameUI + "/" + u.Id + "/" + u.PinYin));
        }

        [Fact]
        public void ConversationPageTakesNewestFirstForItsPagingIds()
        {
            // With isLast set, parsing this reply with ids 1007 and 1005 gives LastID 1007, the
            // first item. EarlierID is the last item's id minus one: 1005 − 1 = 1004.
            var api = new DirectMssageList(null, r => { }, "https://api.weibo.com/2/direct_messages/conversation.json", "2");
            api.isLast = true;
            // The reply is built in memory, so DataParse runs without any request.
            var reply = new HttpWorkerResponse { RawBytes = Encoding.UTF8.GetBytes("{\"direct_messages\":[{\"id\":1007},{\"id\":1005}]}") };
            api.DataParse(reply);
            Assert.Equal(APIError.StateAPI.Completed, api.Error.StateCode);
            Assert.Equal(("1007", "1004"), (api.LastID, api.EarlierID));
        }
    }
}
