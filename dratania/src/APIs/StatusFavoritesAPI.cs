/*
 * Fetches the current user's favorites in pages of 20. Working_default requests the plain Url
 * without a page parameter. Each non-empty reply adds one to MoreID, which starts at "1", so
 * Get_More then asks for the following page. An empty reply sets NoData and leaves MoreID where it
 * is.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;
using Microsoft.Phone.Controls;
namespace dratania.APIs
{
    public class StatusFavoritesAPI : API, IMoreInfo_API
    {
        public StatusFavoritesAPI(PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rooturl)
            : base(progressBar, callbackVM,rooturl)
        {
            this.NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            // Page counter: after the first non-empty reply it becomes "2", so the first Get_More
            // asks for page 2.
            MoreID = "1";
        }

        #region 实现接口 IAPI
        public override string Url
        {
            get
            {
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&&count=20";
            }
        }
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                NetWorker.StartGetting(Url);
            }
        }
        #endregion
        #region 成员变量 属性
        public string MoreID { get; set; }
        public string MoreUrl
        {
            get
            {
                // Example: MoreID "3" gives Url + "&page=3".
                return this.Url + "&page=" + MoreID;
            }
        }
        #endregion
        #region 实现接口IMoreInfo_API
        public void Get_More()
        {
            if (!_running)
            {
                _running = true;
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
                //改变为字符串
                workerresponse.RawAsString = Encoding.UTF8.GetString(
                    workerresponse.RawBytes, 0, workerresponse.RawBytes.Length);
                //改成JSON
                workerresponse.RawAsJobject = JObject.Parse(workerresponse.RawAsString);

                // On an API error reply neither the page counter nor the result array is changed.
                if (Error.GetStateCode(workerresponse.RawAsJobject) != APIError.StateAPI.Error)
                {
                    // A reply without "favorites" leaves null here and the HasValues check throws
                    // into the catch.
                    workerresponse.RawAsJarray = (JArray)workerresponse.RawAsJobject["favorites"];
                    if (workerresponse.RawAsJarray.HasValues)
                    {
                        Error.StateCode = APIError.StateAPI.Completed;
                        // MoreID is kept as text, so it is converted to a number for the increment
                        // and back again.
                        MoreID = (MoreID.ToInt32() + 1).ToString();
                    }
                    else
                    {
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
