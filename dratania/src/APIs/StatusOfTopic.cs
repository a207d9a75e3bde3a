/*
 * Reads statuses for a topic by reusing StatusOfUserBatch and changing only the request Url.
 */
using System;
using Microsoft.Phone.Controls;
using dratania.Models;
using dratania.Models.NetWorker;

namespace dratania.APIs
{
    public class StatusOfTopic:StatusOfUserBatch
    {
        public StatusOfTopic(PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rooturl)
            : base(progressBar, callbackVM,rooturl)
        {
        }

        #region API
        public override string Url
        {
            get
            {
                // The topic in Key is appended as the trend parameter exactly as stored.
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&count=20"
                    + "&trend=" + Key;
            }
        }
        #endregion
    }
}
