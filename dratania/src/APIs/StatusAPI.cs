/*
 * Timeline API with paging anchors. Working_default and Get_Last fetch newer statuses after
 * LastID, and Get_Earlier fetches older ones below EarlierID. Each sets isLast so DataParse knows
 * which anchor to move, and each does nothing while _running is true. RestState clears _running
 * and sets isLast back to false. Reset_Feature switches Key and drops the cache and anchors, and
 * ResetAll follows it with RestState.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Phone.Controls;
using dratania.Models;
using dratania.Models.NetWorker;
using System.Windows;

namespace dratania.APIs
{
    public partial class StatusAPI : API, ILast_Earlier_API, IModify_API
    {
        /// <summary>
        /// Holds the statuses from newer-status fetches; this array is what the save and load
        /// methods persist.
        /// </summary>
        private JArray _rawDataArray;

        #region constructor
        public StatusAPI(PerformanceProgressBar progressBar,  Action<HttpWorkerResponse> callbackVM, string rooturl)
            : base(progressBar, callbackVM, rooturl)
        {
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest(); //  默认值 .从API调用处开始 DataParse成功调用 ResetWork() 自动回到默认值
            _running = false;
            _rawDataArray = new JArray();
            Key = "0";
            LastID = "0";
            EarlierID = "0";
            isFirstTime = true;
        }
        #endregion
        // 功能函数 实现API方法
        public override void Working_default()
        {
            if (_running == false)
            {
                _running = true;
                isLast = true;
                // "0" means no anchor yet, so the first load uses the bare Url. Later calls ask
                // only for statuses newer than LastID.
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
        public void Get_Last()
        {
            if (_running == false)
            {
                _running = true;
                isLast = true;
                NetWorker.StartGetting(LastUrl);
            }

        }

        public void Get_Earlier()
        {
            if (_running == false)
            {
                _running = true;
                isLast = false;
                NetWorker.StartGetting(EarlierUrl);
            }
        }
        // api完整请求Url添加锚点(LastID,EarlierID)功能接口 
        public string LastID { get; set; }
        public string EarlierID { get; set; }
        public bool isFirstTime { get; set; }
        // 表示当前频道或分类或标签项
        public string Key { get; set; }
        public string KeyUrl { get { return Url; } }
        /// <summary>
        /// For example, an EarlierID of 999 appends &amp;max_id=999.
        /// </summary>
        public string EarlierUrl { get { return Url + "&max_id=" + EarlierID; } }
        public string LastUrl { get { return Url + "&since_id=" + LastID; } }

        // 需要ILast_Earlier_API
        // 用于判断是否获取比last_id 还要新的微博
        public bool isLast { get; set; }

        /// <summary>
        /// Ignored while a request is running, so the cache and anchors are not replaced under a
        /// response still in flight.
        /// </summary>
        public void Reset_Feature(string key)
        {
            if (_running == false)
            {
                _rawDataArray = new JArray();
                LastID = "0";
                EarlierID = "0";
                _running = false;   // _running自作主张啦，相当于重建对象
                isFirstTime = true; 
                isLast = true;
                Key = key;
            }
        }

        public void Rest_ILast_Earlier_API()
        {
            isLast = false;
        }

        public override void RestState()
        {
            base.RestState();
            Rest_ILast_Earlier_API();
        }

        /// <summary>
        /// If a request is still running, Reset_Feature does nothing and RestState then only clears
        /// the flags, so Key, the cache and the anchors stay as they were.
        /// </summary>
        public void ResetAll()  // 用于重新刷新
        {
            Reset_Feature("0");
            RestState();
        }
    }
}
