/*
 * Reads the statuses of one list, identified by the inherited Key, reusing StatusAPI's state and
 * parsing and changing only the request Url and how the first fetch is chosen.
 */
using System;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;
using Microsoft.Phone.Controls;
namespace dratania.APIs
{
    public class StatusGroupAPI : StatusAPI, IModify_API
    {
        public StatusGroupAPI(PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rooturl)
            : base(progressBar, callbackVM,rooturl)
        {
        }
        /// <summary>
        /// While LastID is still "0" the plain Url is fetched; after that only items newer than
        /// LastID are requested through LastUrl.
        /// </summary>
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                isLast = true;
                if (LastID == "0")
                {
                    NetWorker.StartGetting(Url);
                }
                else
                {
                    NetWorker.StartGetting(LastUrl);
                }
            }
        }
        #region API
        public override string Url
        {
            get
            {
                // Example: Key "42" gives RootUrl + "?access_token=" + decoded token +
                // "&count=20&list_id=42".
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&count=20"
                    + "&list_id=" + Key;
            }
        }
        #endregion
    }
}
