/*
 * Reuses UserDetailAPI's cursor paging and reply parsing for a chosen user, rebuilding Url from
 * Key and CountofPage instead of the current account's uid.
 */
using System;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;

namespace dratania.APIs
{
    public class UserListAPI:UserDetailAPI,IModify_API,ICountOfPage
    {
        public UserListAPI(
            PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rootUrl)
            : this(progressBar, callbackVM, rootUrl,string.Empty)
        { }
        public UserListAPI(
            PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rootUrl,string uid)
            : base(progressBar, callbackVM, rootUrl)
        {
            this.Key = uid;
            // Page size kept as text, "20" by default; changing it affects every later request.
            this.CountofPage = "20";
        }

        #region API
        public string Key { get; set; }

        public string KeyUrl
        {
            get
            {
                return this.Url;
            }
        }
        public string CountofPage { get; set; }
        public override string Url
        {
            get
            {
                // Example: Key "77" and CountofPage "20" give RootUrl + "?access_token=" + decoded
                // token + "&uid=77&count=20", and MoreUrl adds "&cursor=" and the stored cursor.
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&uid=" + Key
                    + "&count=" + CountofPage;
            }
        }
        #endregion
    }
}
