/*
 * Fetches one user's profile, looked up either by uid or by screen name. The private constructor
 * can only be reached through the two factory methods, each of which fixes _filter to the matching
 * parameter name so that Url pairs it with Key. A successful reply is handed on whole in
 * RawAsJtoken, and errors and exceptions go through the same base call.
 */
using System;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;

namespace dratania.APIs
{
    public class UserSingleDetailAPI : API, IModify_API
    {
        public static UserSingleDetailAPI CreateUserSingleDetailAPI_With_ID(
            PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM, 
            string rootUrl,string id)
        {
            // Lookup by numeric id: the query gets "uid=" followed by the id.
            return new UserSingleDetailAPI(progressBar, callbackVM, rootUrl,"uid=",id);
        }
        public static UserSingleDetailAPI CreateUserSingleDetailAPI_With_Name(
            PerformanceProgressBar progressBar,Action<HttpWorkerResponse> callbackVM, 
            string rootUrl,string name)
        {
            // Lookup by display name: the query gets "screen_name=" followed by the name.
            return new UserSingleDetailAPI(progressBar, callbackVM, rootUrl, "screen_name=", name);
        }
        private UserSingleDetailAPI(
            PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rootUrl,string filter,string key)
            : base(progressBar, callbackVM, rootUrl)
        {
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            this._filter = filter;
            this.Key = key;
        }
        /// <summary>
        /// Query parameter name including its trailing "=", set once by the chosen factory.
        /// </summary>
        private string _filter;
        #region 实现接口IAPI
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                // There is no paging: every call repeats the same request.
                NetWorker.StartGetting(Url);
            }
        }

        public string Key { get; set; }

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
                // Example: the name factory with "abc" gives RootUrl + "?access_token=" + decoded
                // token + "&screen_name=abc".
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&" + _filter + Key;
            }
        }
        #endregion
        #region 覆盖父类WorkingComleted 和NETWORKERWorkingComleted
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                workerresponse.RawAsJobject = JObject.Parse(System.Text.Encoding.UTF8.GetString(
                    workerresponse.RawBytes, 0, workerresponse.RawBytes.Length));
                if (Error.GetStateCode(workerresponse.RawAsJobject) != APIError.StateAPI.Error)
                {
                    // On an API error reply this method leaves RawAsJtoken unset.
                    workerresponse.RawAsJtoken = workerresponse.RawAsJobject;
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
