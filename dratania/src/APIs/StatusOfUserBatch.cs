/*
 * Fetches statuses for the batch of user ids held in Key, using a GET request. Working_default
 * starts one request, guarded by _running. DataParse decodes the body and, when the API reports no
 * error, reads "statuses": a non-empty page sets Completed and advances MoreID by one, and an
 * empty page sets NoData. Success and failure both end in the token-expiry check, which also runs
 * any queued callback.
 */
using System;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;
using System.Windows;
using System.Text;

namespace dratania.APIs
{
    public class StatusOfUserBatch : StatusFavoritesAPI // 设计的丑陋是因为还没有接受: 数据服务是针对数据的而不是针对客户(UI)的
    {
        public StatusOfUserBatch(PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rooturl)
            : base(progressBar, callbackVM,rooturl)
        {
            this.NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            // The page counter starts at 1 and is advanced in DataParse after each non-empty page.
            MoreID = "1";
            // Stays empty until the caller sets it; Url appends it as the uids value.
            Key = "";
        }

        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                NetWorker.StartGetting(Url);
            }
        }
        #region API
        public override string Url
        {
            get
            {
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&&feature=1"
                    + "&uids=" + Key;
            }
        }
        public string Key { get; set; }
        public string KeyUrl
        {
            get
            {
                return this.Url + "&uids=" + Key;
            }
        }
        #endregion
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                // Marked Completed before parsing; the catch overwrites this with Error if
                // decoding or parsing fails.
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                //改变为字符串
                workerresponse.RawAsString = Encoding.UTF8.GetString(
                    workerresponse.RawBytes, 0, workerresponse.RawBytes.Length);
                //改成JSON
                workerresponse.RawAsJobject = JObject.Parse(workerresponse.RawAsString);

                // On an API error the statuses array is skipped and MoreID does not move.
                if (Error.GetStateCode(workerresponse.RawAsJobject) != APIError.StateAPI.Error)
                {
                    workerresponse.RawAsJarray
                        = (JArray)workerresponse.RawAsJobject["statuses"];
                    if (workerresponse.RawAsJarray.HasValues)
                    {
                        Error.StateCode = APIError.StateAPI.Completed;
                        // For example, MoreID "1" becomes "2" after the first non-empty page;
                        // empty pages do not advance it.
                        MoreID = (MoreID.ToInt32() + 1).ToString();
                    }
                    else
                    {
                        Error.StateCode = APIError.StateAPI.NoData;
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

        
    }
}
