/*
 * Fetches the reposts of one status, given by id, in pages of 8 and tracks two paging edges:
 * LastID for newer items and EarlierID for older ones. Working_default, Get_Last and Get_Earlier
 * each set _running and isLast, then start a GET through NetWorker. DataParse later reads the
 * "reposts" array and moves one edge or the other, depending on the isLast value left by the call
 * that started the request. A call made while _running is set does nothing, so each request must
 * finish before the next one can start.
 */
using System;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;

namespace dratania.APIs
{
    /// <summary>
    /// Reposts of one status, paged both ways 8 at a time, read from the "reposts" array.
    /// </summary>
    public class Repost_OneStatusAPI : API, ILast_Earlier_API, IModify_API
    {
        public Repost_OneStatusAPI(
            PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rootUrl,string id)
            : base(progressBar, callbackVM, rootUrl)
        {
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            Key = id;
            // Both ids start at "0", so a Get_Last or Get_Earlier before any load sends since_id=0
            // or max_id=0.
            LastID = "0";
            EarlierID = "0";
            // isFirstTime makes the first reply set the lower edge for older pages too.
            isFirstTime = true;
        }
        #region 实现接口IAPI
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                // The first load counts as a newer fetch, so the top id gets recorded.
                isLast = true;
                NetWorker.StartGetting(Url);
            }
        }
        #endregion

        #region 实现接口ILast_Earlier_API
        /// <summary>
        /// Asks only for reposts newer than LastID. A call made while a request is running is
        /// dropped, not queued.
        /// </summary>
        public void Get_Last()
        {
            if (!_running)
            {
                _running = true;
                isLast = true;
                NetWorker.StartGetting(LastUrl);
            }
        }

        /// <summary>
        /// With isLast false the reply goes to the else branch in DataParse, which lowers EarlierID
        /// and leaves LastID alone.
        /// </summary>
        public void Get_Earlier()
        {
            if (!_running)
            {
                _running = true;
                isLast = false;
                NetWorker.StartGetting(EarlierUrl);
            }
        }
        #endregion

        #region 成员变量，属性
        public string Key { get; set; }


        /// <summary>
        /// Same text as Url, so it carries the token and the status id.
        /// </summary>
        public string KeyUrl
        {
            get
            {
                return this.Url;
            }
        }
        public string LastID { get; set; }
        public string EarlierID { get; set; }
        public bool isLast { get; set; }
        public bool isFirstTime { get; set; }
        /// <summary>
        /// Only isLast is cleared; LastID, EarlierID and isFirstTime keep the paging position
        /// across a reset.
        /// </summary>
        public void Rest_ILast_Earlier_API()
        {
            isLast = false;
        }
        /// <summary>
        /// Runs the base reset first, then clears isLast so a later reply is not taken for a newer
        /// fetch by mistake.
        /// </summary>
        public override void RestState()
        {
            base.RestState();
            this.Rest_ILast_Earlier_API();
        }
        public string EarlierUrl
        {
            get
            {
                // Url already has count=8, so this URL carries the count twice.
                return this.Url + "&max_id=" + EarlierID + "&count=" + 8;
            }
        }
        public string LastUrl
        {
            get
            {
                return this.Url + "&since_id=" + LastID
                     + "&count=" + 8;
            }
        }
        public override string Url
        {
            get
            {
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&id=" + Key
                    + "&count=" + 8;
            }
        }
        #endregion
        #region 实现接口API
        /// <summary>
        /// The bytes are read as UTF-8 JSON. Bad JSON, or a missing "reposts" array (the cast gives
        /// null and HasValues throws), ends in the catch block.
        /// </summary>
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                JObject tempJObject = JObject.Parse(System.Text.Encoding.UTF8.GetString(
                    workerresponse.RawBytes,0, workerresponse.RawBytes.Length));
                if (Error.GetStateCode(tempJObject) != APIError.StateAPI.Error)
                {
                    workerresponse.RawAsJarray = (JArray)tempJObject["reposts"];
                    if (workerresponse.RawAsJarray.HasValues)
                    {
                        Error.StateCode = APIError.StateAPI.Completed;
                        if (isLast)
                        {
                            // Items come newest first, so the first id becomes the next since_id.
                            LastID = (workerresponse.RawAsJarray[0]["id"]).ToString();
                            // EarlierID is set only on the first newer fetch so that later ones do
                            // not move the older-page edge.
                            if (isFirstTime)
                            {
                                Int64 idlastitem = workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1]["id"].ToObject<Int64>();
                                // Example: oldest id 700 gives EarlierID "699".
                                EarlierID = (idlastitem - 1).ToString();
                                isFirstTime = false;
                            }
                        }
                        else
                        {
                            // An older page moves EarlierID to one below its oldest item. Example:
                            // oldest id 650 gives "649".
                            Int64 idlastitem = workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1]["id"].ToObject<Int64>();
                            EarlierID = (idlastitem - 1).ToString();
                        }
                    }
                    else
                    {
                        // On an empty page both ids stay as they were, so the next request of the
                        // same kind asks for the same range again.
                        Error.StateCode = APIError.StateAPI.NoData;
                    }

                }
                else
                {
                    // Unlike the comment classes, an error reply here also sets the state to
                    // NoData.
                    Error.StateCode = APIError.StateAPI.NoData;
                }
                return base.IsTokenExpired_ExcutQueueCallBack();
            }
            catch (Exception err)
            {
                // On failure no id or flag is changed, so a retry repeats the same request.
                workerresponse.ResponseStatus = ResponseStatus.Error;
                workerresponse.ErrorException = err;  
                workerresponse.ErrorMessage = err.Message;
                return base.IsTokenExpired_ExcutQueueCallBack();
            }


        }
        #endregion
    }
}
