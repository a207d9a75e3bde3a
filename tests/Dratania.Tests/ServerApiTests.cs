// Tests of the app's own API classes and parsers against the stand-in server (started in-process;
// the app's requests reach it through DRATANIA_SERVER).
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using dratania;
using dratania.APIs;
using dratania.Models;
using dratania.Models.NetWorker;
using Server;
using Xunit;

namespace Dratania.Tests
{
    /// <summary>
    /// Tests in the "App" collection never run in parallel with each other in xUnit, which matters
    /// here because each test changes a process-wide environment variable and the static App state.
    /// </summary>
    [Collection("App")]
    public class ServerApiTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own freshly started
        /// server and its own data.
        /// </summary>
        readonly StandInServer _server = StandInServer.Start();

        public ServerApiTests()
        {
            Environment.SetEnvironmentVariable("DRATANIA_SERVER", _server.BaseUrl);
        }

        public void Dispose()
        {
            // The variable is cleared before the server stops, so nothing that runs after this
            // test is sent to a server that is already gone.
            Environment.SetEnvironmentVariable("DRATANIA_SERVER", null);
            _server.Dispose();
        }

        /// <summary>Starts the API class's request and waits for its view-model callback.</summary>
        static HttpWorkerResponse Call<T>(Func<Action<HttpWorkerResponse>, T> make, out T api) where T : API
        {
            // The callback assigns the response and only then sets the event, so once Wait returns
            // true the caller reads the response that was stored.
            var done = new ManualResetEventSlim();
            HttpWorkerResponse response = null;
            api = make(r => { response = r; done.Set(); });
            api.Working_default();
            // The 15-second bound turns a request that never calls back into a failed assertion
            // rather than a hung test run.
            Assert.True(done.Wait(15000), "no callback");
            return response;
        }

        static HttpWorkerResponse Grant(string name, string password, out GetTokenAPI api)
        {
            return Call(cb =>
            {
                var a = new GetTokenAPI(null, cb, "https://api.weibo.com/oauth2/access_token");
                // The name and password are escaped so that characters such as & or = inside them
                // cannot break the form body into extra fields.
                a.PostData = "client_id=YOUR_APP_KEY&client_secret=YOUR_APP_SECRET&grant_type=password&username="
                    + Uri.EscapeDataString(name) + "&password=" + Uri.EscapeDataString(password);
                return a;
            }, out api);
        }

        /// <summary>Signs in the way the login page does and stores the account as current.</summary>
        static void SignIn(string name, string password)
        {
            var response = Grant(name, password, out GetTokenAPI api);
            // Every later step depends on a successful grant, because it reads fields from that
            // grant's JSON response.
            Assert.Equal(APIError.StateAPI.Completed, api.Error.StateCode);
            // The saved setting and the in-memory Accounts are both reset, so accounts left by an
            // earlier test never reach this one.
            IsolatedStorageSettings.ApplicationSettings.Remove("Accounts");
            App.Accounts = new Accounts();
            // Accounts.Add takes byte arrays, so each response field is turned into its JSON text
            // and then into UTF-8 bytes; a uid of 1000002 becomes the bytes of "1000002".
            Func<string, byte[]> b = k => Encoding.UTF8.GetBytes(response.RawAsJobject[k].ToString());
            App.Accounts.Add(Encoding.UTF8.GetBytes(name), Encoding.UTF8.GetBytes(password), b("uid"), b("access_token"), b("expires_in"), b("remind_in"), true);
            // The theme is created without running its constructor, so every field except
            // RefreshCount keeps its default value.
            App.MyTheme = (AppTheme)RuntimeHelpers.GetUninitializedObject(typeof(AppTheme));
            App.MyTheme.RefreshCount = "40";
        }

        static RawStatus[] HomeTimeline(out StatusAPI api)
        {
            var response = Call(cb => new StatusAPI(null, cb, "https://api.weibo.com/2/statuses/friends_timeline.json"), out api);
            // The method returns null on an error, so callers can tell the failure apart and then
            // read api.Error.
            return api.Error.StateCode == APIError.StateAPI.Error ? null : response.RawAsJarray.Select(t => new RawStatus(t, "test")).ToArray();
        }

        [Fact]
        public void HomeTimelineParsesIntoRawStatus()
        {
            SignIn("alice", "alice123");
            var statuses = HomeTimeline(out _);
            // alice follows bob and carol, not dave; newest first
            Assert.Contains(statuses, s => s.text == "广州的早茶真好吃" && s.user.screen_name == "Carol");
            Assert.DoesNotContain(statuses, s => s.user.screen_name == "Dave");
            // The ids are compared as numbers, because comparing them as text would put "999"
            // after "1000".
            Assert.Equal(statuses.OrderByDescending(s => long.Parse(s.id)).Select(s => s.id), statuses.Select(s => s.id));
            // the parsers read every field in order and stop silently at the first missing one
            Assert.All(statuses, s => Assert.False(string.IsNullOrEmpty(s.CreatedAtUI)));
            Assert.All(statuses, s => Assert.Equal("0", s.comments_count));
            Assert.All(statuses, s => Assert.Equal(s.user.screen_name == "Alice" ? 0 : -1, s.user.verified_type));
        }

        [Fact]
        public void PostedStatusIsReadBackOnTheUsersTimeline()
        {
            SignIn("bob", "bob123");
            // The stored token is kept as bytes and decoded back to text before it goes into the
            // post body.
            string token = Account.Decode(App.Accounts.CurrentUser.Token), text = "周末去爬山 & 野餐 #晴天#";
            // This text contains & and #, so it must be escaped to reach the server unchanged and
            // match the text read back.
            Call(cb => new PostStringAPI(null, cb, "https://api.weibo.com/2/statuses/update.json") { PostData = "access_token=" + token + "&status=" + Uri.EscapeDataString(text) }, out PostStringAPI post);
            Assert.Equal(APIError.StateAPI.Completed, post.Error.StateCode);

            // Index 0 is read on the assumption that the user timeline lists the newest status
            // first.
            var response = Call(cb => new StatusUsersAPI(null, cb, "https://api.weibo.com/2/statuses/user_timeline.json", "1000002"), out StatusUsersAPI read);
            var newest = new RawStatus(response.RawAsJarray[0], "test");
            Assert.Equal(text, newest.text);
            Assert.Equal("Bob", newest.user.screen_name);
        }

        [Fact]
        public void WrongPasswordGetsTheLoginErrorCode()
        {
            Grant("alice", "not-her-password", out GetTokenAPI api);
            Assert.Equal(APIError.StateAPI.Error, api.Error.StateCode);
            Assert.Equal("21325", api.Error.error_code);
        }

        [Fact]
        public void ExpiredTokenIsRenewedByThePasswordGrant()
        {
            SignIn("alice", "alice123");
            string old = Account.Decode(App.Accounts.CurrentUser.Token);
            // The store is changed under its own lock, because the in-process server can be
            // handling requests on other threads at the same time.
            lock (_server.Store) _server.Store.ExpireToken("alice");

            Assert.Null(HomeTimeline(out StatusAPI api));
            Assert.Equal("21327", api.Error.error_code);

            // the worker renews the token in the background; the next call works with the new one
            for (int i = 0; i < 100 && Account.Decode(App.Accounts.CurrentUser.Token) == old; i++) Thread.Sleep(100);
            Assert.NotEqual(old, Account.Decode(App.Accounts.CurrentUser.Token));
            Assert.NotEmpty(HomeTimeline(out _));
        }
    }
}
