/*
 * Fetches the comments on one status, whose id is held in Key, eight at a time. Paging works in
 * both directions: each request sets isLast before the GET, and DataParse uses it to update LastID
 * or EarlierID. The older boundary is set only from the first newest-page reply, tracked with
 * isFirstTime. No comments are kept here.
 */
using System;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;

namespace dratania.APIs
{
    public class Comment_OneStatusAPI : API, ILast_Earlier_API, IModify_API
    {
        public Comment_OneStatusAPI(
            PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rootUrl,string id)
            : base(progressBar, callbackVM, rootUrl)
        {
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            Key = id;
            // Makes the first successful newest-page reply also set EarlierID.
            isFirstTime = true;
        }
        #region 实现接口IAPI
        /// <summary>
        /// Always fetches the plain Url regardless of LastID, and marks the reply as a newest page.
        /// </summary>
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                isLast = true;
                NetWorker.StartGetting(Url);
            }
        }
        #endregion

        #region 实现接口ILast_Earlier_API
        public void Get_Last()
        {
            if (!_running)
            {
                _running = true;
                isLast = true;
                NetWorker.StartGetting(LastUrl);
            }
        }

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
       

        public string KeyUrl
        {
            get
            {
                return this.Url;
            }
        }
        public bool isFirstTime { get; set; }
        public string LastID { get; set; }
        public string EarlierID { get; set; }
        public string EarlierUrl
        {
            get
            {
                // Example: EarlierID "99" gives Url + "&max_id=99&count=8".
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
                // Example: Key "123" gives RootUrl + "?access_token=" + decoded token +
                // "&id=123&count=8".
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&id=" + Key
                    + "&count=" + 8;
            }
        }
        #endregion
        #region 实现接口 ILast_Earlier_API
        public bool isLast { get; set; }
        public void Rest_ILast_Earlier_API()
        {
            isLast = false;
        }
        #endregion
        #region 扩展属性
        public override void RestState()
        {
            base.RestState();
            this.Rest_ILast_Earlier_API();
        }
        #endregion

        #region API
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                JObject tempJObject = JObject.Parse(System.Text.Encoding.UTF8.GetString(
                    workerresponse.RawBytes,
                    0, workerresponse.RawBytes.Length));
                if (Error.GetStateCode(tempJObject) != APIError.StateAPI.Error)
                {
                    // A reply without "comments" makes the next line throw, which the catch
                    // reports as an error.
                    workerresponse.RawAsJarray = (JArray)tempJObject["comments"];
                    if (workerresponse.RawAsJarray.HasValues)
                    {
                        Error.StateCode = APIError.StateAPI.Completed;
                        if (isLast)
                        {
                            LastID = (workerresponse.RawAsJarray[0]["id"]).ToString();
                            // Only the first newest-page reply sets EarlierID, then the flag is
                            // cleared, so later Get_Last replies move only LastID. Example: ids
                            // 210 down to 203 give LastID "210" and EarlierID "202".
                            if (isFirstTime)
                            {
                                Int64 idlastitem = workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1]["id"].ToObject<Int64>();
                                EarlierID = (idlastitem - 1).ToString();
                                isFirstTime = false;
                            }
                        }
                        else
                        {
                            // Older pages push the boundary to one below their oldest id.
                            Int64 idlastitem = workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1]["id"].ToObject<Int64>();
                            EarlierID = (idlastitem - 1).ToString();
                        }
                    }
                    else
                    {
                        // An empty reply leaves both ids unchanged.
                        Error.StateCode = APIError.StateAPI.NoData;
                    }
                }
                // Every path, including the catch below, returns the result of this base call.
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
