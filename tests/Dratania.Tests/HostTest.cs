// The start every host-driven test shares: the stand-in server in-process, a clean isolated store, and the
// phone host (stubs/PhoneHost) powered on against them; all three go when the test ends.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Server;
using Xunit;

namespace Dratania.Tests
{
    public abstract class HostTest : IDisposable
    {
        protected readonly StandInServer _server = StandInServer.Start();
        protected readonly string _store = Phone.NewStoreFolder();
        protected Phone _phone;

        protected HostTest()
        {
            _phone = new Phone(new StringWriter(), _store, _server);
            _phone.Start();
        }

        public virtual void Dispose()
        {
            _phone.Dispose();
            _server.Dispose();
            try { Directory.Delete(_store, true); } catch (IOException) { }
        }

        /// <summary>Signs a seed user in on LoginPage (its password is its name + "123").</summary>
        protected void SignIn(string name)
        {
            _phone.Do("type tbName " + name);
            _phone.Do("type tbPassWord " + name + "123");
            _phone.Do("tap 登录");
            Assert.StartsWith("page: MainPage", _phone.Do("show"));
        }

        /// <summary>A seed user acting on the service directly: a password grant, then one form post.</summary>
        protected JToken As(string name, string path, string form)
        {
            using var http = new HttpClient();
            JToken Post(string p, string f) => JToken.Parse(http.PostAsync(_server.BaseUrl + p,
                new StringContent(f, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result);
            string token = (string)Post("/oauth2/access_token", "grant_type=password&username=" + name + "&password=" + name + "123")["access_token"];
            return Post(path, "access_token=" + token + "&" + form);
        }

        protected long Uid(string name) => _server.Store.Users.First(u => u.Name == name).Id;
    }
}
