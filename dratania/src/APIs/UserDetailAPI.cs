/*
 * Fetches a list of users for the current account in cursor-based pages. The first Working_default
 * uses the plain Url, and DataParse stores the reply's next_cursor in MoreID for Get_More to use.
 * A cursor of "0" becomes an empty MoreID, which stops further Get_More calls. A reply without a
 * users array is handed on whole in RawAsJtoken.
 */
using System;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;

namespace dratania.APIs
{
    public class UserDetailAPI : API, IMoreInfo_API
    {
        public UserDetailAPI(
            PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rootUrl):
            base(progressBar,callbackVM,rootUrl)
        {
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            // "0" means no page has been read yet; Working_default checks it to pick the plain
            // Url.
            MoreID = "0";
        }
        #region 实现接口 IMoreInfo_API
        public string MoreID { get; set; }
        public string MoreUrl
        {
            get
            {
                return this.Url + "&cursor=" + MoreID;
            }
        }
        public void Get_More()
        {
            // An empty MoreID means the last page has already been read, so the call does nothing.
            if (!this._running && MoreID!=string.Empty)
            {
                this._running = true;
                NetWorker.StartGetting(MoreUrl);
            }
        }
        #endregion
        #region API
        public override void Working_default()
        {
            if (!this._running)
            {
                this._running = true;
                // Later calls resume from the stored cursor through MoreUrl.
                if (MoreID == "0")
                {
                    NetWorker.StartGetting(Url);
                }
                else
                {
                    NetWorker.StartGetting(MoreUrl);
                }
            }
        }
        public override string Url
        {
            get
            {
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&uid=" + (App.Accounts.CurrentUser.Uid).Decode();
            }
        }
        #endregion
        #region 覆盖父类API.WorkingComleted 和NETWORKERWorkingComleted
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                workerresponse.RawAsJobject = JObject.Parse( System.Text.Encoding.UTF8.GetString(
                    workerresponse.RawBytes, 0, workerresponse.RawBytes.Length));
                if (Error.GetStateCode(workerresponse.RawAsJobject) != APIError.StateAPI.Error)
                {
                    // Assignment and null test share one line: a missing "users" key gives null,
                    // and the else branch hands over the whole object instead.
                    if ((workerresponse.RawAsJarray = (JArray)workerresponse.RawAsJobject["users"]) != null)
                    {
                        string tempCursor = (workerresponse.RawAsJobject["next_cursor"]).ToString();
                        // Example: next_cursor 40 stores "40" for the next MoreUrl, while
                        // next_cursor 0 stores an empty string so Get_More stops.
                        if (tempCursor == "0")
                            MoreID = string.Empty;
                        else
                            MoreID = tempCursor;
                    }
                    else
                    {
                        workerresponse.RawAsJtoken = workerresponse.RawAsJobject;
                    }

                }
                return base.IsTokenExpired_ExcutQueueCallBack();
            }
            catch (Exception err)
            {
                workerresponse.ResponseStatus = ResponseStatus.Error;
                workerresponse.ErrorException = err; 
                workerresponse.ErrorMessage = err.Message;
                return base.IsTokenExpired_ExcutQueueCallBack();
            }


        }
        #endregion
    }
}
