/*
 * Runs a keyword search page by page, 20 results per page. The result array is read from the reply
 * property named by dataArrayType, so one class serves different result kinds. The page number
 * lives in _pageIndex: it starts at 1, is reset whenever Key changes, and moves forward in
 * DataParse after each non-empty reply. Repeated Get_More calls therefore walk through the pages,
 * and an empty reply sets NoData without moving on.
 */
using System;
using Microsoft.Phone.Controls;
using dratania.Models;
using dratania.Models.NetWorker;
using Newtonsoft.Json.Linq;
using System.Text;

namespace dratania.APIs
{
    public class SearchAPI : API, IMoreInfo_API
    {
        public SearchAPI(
            PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rootUrl, string qKey, string dataArrayType)
            : base(progressBar, callbackVM, rootUrl)
        {
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            this.Key = qKey;
            _pageIndex = 1;
            _dataArrayType = dataArrayType;
        }
        #region 实现接口 IAPI
        private int _pageIndex;
        private string _key;
        public string Key {
            get { return _key; }
            set
            {
                // Example: after pages 1 and 2 were read, _pageIndex is 3; setting a new Key sends
                // the next request back to page 1.
                _pageIndex = 1;//注意关键字改变就重置这个属性
                _key = value;
            }
        }
        /// <summary>
        /// Name of the JSON property holding the results in each reply.
        /// </summary>
        private string _dataArrayType;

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
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&q=" + Key.UrlEncode()
                    + "&count=20";
            }
        }
        public override void RestState()
        {
            base.RestState();
        }
        /// <summary>
        /// Asks for the current page, which is page 1 until a reply moves it on.
        /// </summary>
        public override void Working_default()
        {
            Get_More();
        }
        #endregion
        #region 实现接口IMoreInfo_API
        public string MoreID
        {
            // Derived from _pageIndex; the empty setter ignores assignment, so the page moves only
            // through DataParse or a new Key.
            get { return _pageIndex.ToString(); }
            set { }
        }
        public string MoreUrl
        {
            get
            {
                // Example: at page 2 this is Url + "&page=2".
                return this.Url + "&page=" + MoreID;
            }
        }
        public void Get_More()
        {
            if (!this._running)
            {
                this._running = true;
                NetWorker.StartGetting(MoreUrl);
            }
        }
        #endregion
        #region 覆盖基类API.WorkingComleted和NETWORKER.WorkingCompleted
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                workerresponse.RawAsString = Encoding.UTF8.GetString(
                    workerresponse.RawBytes, 0, workerresponse.RawBytes.Length);
                workerresponse.RawAsJobject = JObject.Parse(workerresponse.RawAsString);
                if (Error.GetStateCode(workerresponse.RawAsJobject) != APIError.StateAPI.Error)
                {
                    // A missing property yields null and the HasValues check throws into the
                    // catch.
                    workerresponse.RawAsJarray = (JArray)workerresponse.RawAsJobject[_dataArrayType];
                    if (workerresponse.RawAsJarray.HasValues)
                    {
                        Error.StateCode = APIError.StateAPI.Completed;
                        // Only non-empty replies advance the page, so after an empty page a retry
                        // asks for the same page again.
                        _pageIndex++;
                    }
                    else
                    {
                        Error.StateCode = APIError.StateAPI.NoData;
                    }
                }
                return base.IsTokenExpired_ExcutQueueCallBack();
            }
            catch (Exception e)
            {
                workerresponse.ResponseStatus = ResponseStatus.Error;
                workerresponse.ErrorException = e; 
                workerresponse.ErrorMessage = e.Message;
                return base.IsTokenExpired_ExcutQueueCallBack();
            }
        }        
        #endregion
    }
}
