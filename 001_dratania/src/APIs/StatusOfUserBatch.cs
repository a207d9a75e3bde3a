using System;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;
using System.Windows;

namespace dratania.APIs
{
    /// <summary>
    /// The batch endpoint ignores feature and uses the uids in Key.
    /// </summary>
    public class StatusOfUserBatch : StatusAPI, ILast_Earlier_API, IModify_API // 设计的丑陋是因为还没有接受: 数据服务是针对数据的而不是针对客户(UI)的
    {
        public StatusOfUserBatch(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rooturl)
            : base(progressBar, callbackVM, rooturl)
        {
        }
        public override string Url
        {
            get
            {
                return  RootUrl + "?access_token=" + Models.Account.Decode(App.Accounts.CurrentUser.Token) + "&" + "feature=0" + "&uids=" + Key + "&count=" + App.MyTheme.RefreshCount;
            }
        }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            // The base parse sets the anchors. A failed base parse leaves RawAsJobject null or an
            // error body, so the next line can throw.
            base.DataParse(workerresponse);
            workerresponse.RawAsJarray = (JArray)workerresponse.RawAsJobject["statuses"];
            if (workerresponse.RawAsJarray.HasValues)
            {
                Error.StateCode = APIError.StateAPI.Completed;
                // This endpoint doesn't accept max_id, so the earlier anchor always returns to
                // "0".
                EarlierID = "0"; // 这个联合api不支持MX_Id
            }
            else
            {
                Error.StateCode = APIError.StateAPI.NoData;
            }
            return IsTokenExpired_ExcutQueueCallBack();
        }
    }
}
