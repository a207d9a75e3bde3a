/*
 * Base class for remote API calls. Each subclass supplies the request Url, parses the raw response
 * in DataParse and starts a request in Working_default. The constructor builds an APIWorker from
 * the view-model callback and DataParse, sets a 25-second timeout, and creates a fresh APIError.
 * Subclasses check and set _running when they start a request, and RestState clears the flag and
 * resets the worker. Parsers finish with IsTokenExpired_ExcutQueueCallBack, which runs any queued
 * one-shot action and then reports whether the current error is a token-expiry code.
 */
using Microsoft.Phone.Controls;
using dratania.Models.NetWorker;
using dratania.Models;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace dratania.APIs
{
    public abstract class API
    {
        public abstract string Url { get; }
        public abstract bool DataParse(HttpWorkerResponse response);
        public abstract void Working_default();

        // Action<HttpWorkerResponse> 将函数作为参数传递    . DataParse方法将在DownLoad方法完成获取后执行
        private Action<HttpWorkerResponse> _callbackVM; 
        protected bool _running; // 状态量 使用中的API不允许再次被调用
        public API(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rootUrl)
        {
            // DataParse is passed as a method group, so the worker calls the subclass override.
            // NetWorker must exist before the timeout call and the ProgressBar and CallbackVM
            // setters use it.
            NetWorker = new APIWorker(progressBar, callbackVM, DataParse);
            _callbackVM = callbackVM;
            NetWorker.SetTimeOut(25);   // 25秒
            Error = new APIError();
            RootUrl = rootUrl;
            _running = false;
        }
        public APIWorker NetWorker { get; set; }
        public PerformanceProgressBar ProgressBar { set { NetWorker.ProgressBar = value; } }  // 用于加载是进度条的显示

        public Action<HttpWorkerResponse> CallbackVM
        {
            get
            {
                return _callbackVM;
            }
            set
            {
                _callbackVM= value;
                // Keeps the worker's callback in step with the stored one. Setting only the field
                // would leave the worker calling the old callback.
                NetWorker.CallBackVM = _callbackVM;
            }
        }

        // 状态量 从微博api返回的状态信息 new APIError()放到构造函数里；
        public APIError Error { get; set; }
        public string RootUrl { get; private set; }
        public Action CallBack_InQueue { get; set; }
        /// <summary>
        /// The queued action runs at most once, because it is cleared right after the call. Expiry
        /// is then judged from the current Error.
        /// </summary>
        protected virtual bool IsTokenExpired_ExcutQueueCallBack()
        {
            if (CallBack_InQueue != null)
            {
                CallBack_InQueue();
                CallBack_InQueue = null;
            }
            return isTokenExpired();
        }

        // 功能函数
        public virtual void CancelWork()
        {
            NetWorker.CancelWork();
        }
        public virtual void RestState() // 子类可以覆盖 重置继承链父类相关其他状态 ，不需要跨类访问
        {
            _running = false;
            NetWorker.ResetWork();
        }
        protected bool isTokenExpired()
        {
            // Only the Error state with one of five fixed error_code values counts as expired. A
            // null Error counts as not expired.
            if (Error != null && Error.StateCode == APIError.StateAPI.Error && (Error.error_code == "21327" || Error.error_code == "21315" || Error.error_code == "21316" || Error.error_code == "21317" || Error.error_code == "21332"))
            {
                return true;
            }
            return false;
        }

    }
}
