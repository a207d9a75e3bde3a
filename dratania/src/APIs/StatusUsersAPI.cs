/*
 * Reads one user's statuses by reusing StatusAPI with a Url built from the uid passed to the
 * constructor and stored in Key; KeyUrl returns that same Url.
 */
using System;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;
using Microsoft.Phone.Controls;

namespace dratania.APIs
{
    public class StatusUsersAPI : StatusAPI, IModify_API
    {
        public StatusUsersAPI(PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rootUrl, string uid)
            : base(progressBar, callbackVM,rootUrl)
        {
            // The uid is kept in Key so Url and KeyUrl pick it up on every request.
            this.Key = uid;
        }
        #region 成员变量，属性
        public string Key { get; set; }

        public string KeyUrl
        {
            get
            {
                return this.Url;
            }
        }
        public override string Url
        {
            get
            {
                // Example: uid "1001" gives RootUrl + "?access_token=" + decoded token +
                // "&uid=1001&count=20".
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&uid=" + Key
                    + "&count=20";
            }           
        }
        #endregion

    }
}
