// The start and sign-in jobs, played through the phone host (stubs/PhoneHost) in-process against the
// in-process stand-in server, each on a clean isolated store.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using dratania;
using dratania.Models;
using PhoneHost;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dratania.Tests
{
    [Collection("App")]
    public class StartTests : HostTest
    {
        string SignIn(string name, string password)
        {
            return _phone.Do("type tbName " + name) + _phone.Do("type tbPassWord " + password) + _phone.Do("tap 登录");
        }

        [Fact]
        public void FirstStartWithoutAccountOpensLoginPage()
        {
            string screen = _phone.Do("show");
            Assert.StartsWith("page: LoginPage /LoginPage.xaml", screen);
            Assert.Contains("tbName textbox \"\"", screen);
            Assert.Contains("tbPassWord password \"\"", screen);
            Assert.Contains("appbar button: 登录", screen);
        }

        [Fact]
        public void SignInSavesTheAccountAndUserInfoAndOpensMainPage()
        {
            Assert.Equal("", SignIn("bob", "bob123"));
            Assert.StartsWith("page: MainPage /MainPage.xaml", _phone.Do("show"));

            IsolatedStorageSettings.ResetForRestart();   // read back what was saved, not the app's copy
            var saved = new Accounts().CurrentUser;
            Assert.Equal("bob", Account.Decode(saved.Name));
            Assert.Equal("bob123", Account.Decode(saved.PassWord));
            Assert.Contains("\"screen_name\":\"Bob\"", ((string)FileHelper.LoadSetting("AccountUserInfo" + saved.Uid)).Replace(" ", ""));
        }

        [Fact]
        public void WrongPasswordShowsTheMessageAndEmptyFieldsDoNothing()
        {
            Assert.Equal("", _phone.Do("tap 登录"));
            Assert.Contains("message: 登录用户或密码错误", SignIn("alice", "not-her-password"));
            string screen = _phone.Do("show");
            Assert.StartsWith("page: LoginPage", screen);
            Assert.DoesNotContain("(disabled)", screen);
            Assert.Null(App.Accounts.CurrentUser);

            _server.Dispose();                                   // no service: the failure is shown and the form works again
            Assert.Contains("message: ", SignIn("alice", "alice123"));
            Assert.DoesNotContain("(disabled)", _phone.Do("show"));
        }

        [Fact]
        public void RestartWithSavedAccountGoesStraightToMainPage()
        {
            SignIn("carol", "carol123");
            _phone.Do("quit");
            using var again = new Phone(new StringWriter(), _store, _server);
            again.Start();
            Assert.StartsWith("page: MainPage /MainPage.xaml", again.Do("show"));
            Assert.Equal("carol", Account.Decode(App.Accounts.CurrentUser.Name));
        }

        /// <summary>With an expired token the 我 tab (users/show) and its 微博 button (CurrentUser page,
        /// statuses/user_timeline) call the service: the failed call makes the app renew the token with the
        /// stored name and password and save it, and the user's statuses then load.</summary>
        [Fact]
        public void ExpiredTokenIsRenewedWithTheStoredCredentials()
        {
            SignIn("alice", "alice123");
            lock (_server.Store) _server.Store.ExpireToken("alice");

            _phone.Do("select _pivot 2");
            Assert.Equal("", _phone.Do("tap 微博"));
            string renewed = Account.Decode(App.Accounts.CurrentUser.Token);
            lock (_server.Store) Assert.Equal("alice", _server.Store.Authenticate(renewed).Name);
            IsolatedStorageSettings.ResetForRestart();
            Assert.Equal(renewed, Account.Decode(new Accounts().CurrentUser.Token));

            _phone.Do("back");
            _phone.Do("tap 微博");
            Assert.Contains("statusList list (2 items)", _phone.Do("show"));
        }
    }
}
