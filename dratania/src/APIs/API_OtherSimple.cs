using System;
using System.Text;
using Microsoft.Phone.Controls;
using dratania.Models;
using dratania.Models.ElnonixData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dratania.Models.NetWorker;
using System.Net.NetworkInformation;
using System.Device.Location;
using dratania.ViewModels;

namespace dratania.APIs
{
    #region GroupListAPI API
    //GET
    public class GroupListAPI : API
    {
        public GroupListAPI(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rooturl) : base(progressBar, callbackVM,rooturl)
        {
            // The uid sent is the current user's, so this returns that user's own friend groups.
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            _running = false;
        }
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                NetWorker.StartGetting(this.Url);
            }
        }
        public override string Url
        {
            get
            {
                return RootUrl + "?access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&uids=" + Account.Decode(App.Accounts.CurrentUser.Uid);
            }
        }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                #endregion
                #region Parse JSON
                workerresponse.RawAsString = Encoding.UTF8.GetString(workerresponse.RawBytes, 0,
                                                   workerresponse.RawBytes.Length);
                workerresponse.RawAsJobject = JObject.Parse(workerresponse.RawAsString);

                //if Weibo Has not Error
                if (Error.GetStateCode(workerresponse.RawAsJobject) != APIError.StateAPI.Error)
                {
                    #region Parse configure RawAsJarray
                    workerresponse.RawAsJarray = (JArray)workerresponse.RawAsJobject["lists"];
                    // A missing "lists" key gives null and HasValues throws, so the catch reports
                    // an error rather than NoData.
                    if (workerresponse.RawAsJarray.HasValues)
                    {
                        Error.StateCode = APIError.StateAPI.Completed;

                    }
                    else { Error.StateCode = APIError.StateAPI.NoData; }
                    #endregion
                }
                #endregion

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
    }
    #endregion

    #region UnreadCountAPI SimpleAPI
    /// <summary>
    /// Takes whatever the service reports as the state; if that is not Error, it is forced to
    /// Completed even when no counts are present.
    /// </summary>
    public class UnreadCountAPI : API
    {
        public UnreadCountAPI(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rooturl) : base(progressBar, callbackVM, rooturl)
        {
            this.NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            _running = false;
        }
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                NetWorker.StartGetting(this.Url);
            }
        }
        public override string Url
        {
            get
            {
                return RootUrl + "?access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&uid=" + Account.Decode(App.Accounts.CurrentUser.Uid);
            }
        }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                #endregion
                #region Parse JSON
                workerresponse.RawAsString = Encoding.UTF8.GetString(workerresponse.RawBytes, 0,
                                                    workerresponse.RawBytes.Length);
                workerresponse.RawAsJobject = JObject.Parse(workerresponse.RawAsString);
                if (Error.GetStateCode(workerresponse.RawAsJobject) != APIError.StateAPI.Error)
                {
                    Error.StateCode = APIError.StateAPI.Completed;
                }


                #endregion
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
    }
    #endregion

    #region SearchUserSuggestion added prominence for modify the UID
    /// <summary>
    /// This reuses UnreadCountAPI's request and Working_default but changes the URL and the parse;
    /// Key is the search text, URL-encoded into the query.
    /// </summary>
    public class SearchUserSuggestion:UnreadCountAPI, IModify_API
    {
        public SearchUserSuggestion(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rooturl):base(progressBar, callbackVM,rooturl)
        {
            Key = string.Empty;
        }

        public string Key { get; set; }

        public string KeyUrl
        {
            get { return Url; }
        }

        public override string Url
        {
            get
            {
                return RootUrl + "?access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&q=" + Key.UrlEncode() + "&type=0";
            }
        }

        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                #endregion
                #region Parse JSON
                workerresponse.RawAsString = Encoding.UTF8.GetString(workerresponse.RawBytes, 0,
                                                    workerresponse.RawBytes.Length);
                // The reply is expected to be a JSON array; an object body makes JArray.Parse
                // throw and leads to the error path.
                workerresponse.RawAsJarray = JArray.Parse(workerresponse.RawAsString);
                if (Error.GetStateCode(workerresponse.RawAsJarray) != APIError.StateAPI.Error)
                {
                    Error.StateCode = APIError.StateAPI.Completed;
                }

                #endregion
                // RestState runs before the base callback, so the next keystroke can start a new
                // search as soon as this reply is handled.
                RestState();
                return base.IsTokenExpired_ExcutQueueCallBack();
            }
            catch (Exception e)
            {
                workerresponse.ResponseStatus = ResponseStatus.Error;
                workerresponse.ErrorException = e;
                workerresponse.ErrorMessage = e.Message;
                RestState();
                return base.IsTokenExpired_ExcutQueueCallBack();
            }
        }
    }
    #endregion
    
    #region CommentRepostCountAPI SimpleAPI
    /// <summary>
    /// Key holds the status ids joined into the "ids" parameter; there is no progress bar, so the
    /// fetch runs without visible progress.
    /// </summary>
    public class CommentRepostCountAPI : UnreadCountAPI, IModify_API
    {
        public CommentRepostCountAPI(string key, Action<HttpWorkerResponse> callbackVM, string rooturl)
            : base(null, callbackVM, rooturl)
        {
            Key = key;
        }
        public string Key { get; set; }

        /// <summary>
        /// KeyUrl is empty, so code that fetches by KeyUrl gets no usable address from this class.
        /// </summary>
        public string KeyUrl
        { get { return ""; } }

        public override string Url
        {
            get
            {
                return RootUrl + "?access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&ids=" + Key;
            }
        }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                #endregion
                #region Parse JSON
                workerresponse.RawAsString = Encoding.UTF8.GetString(workerresponse.RawBytes, 0,
                                                    workerresponse.RawBytes.Length);
                // The body is parsed twice, as a token to check the state and as an array to test
                // for empty; a non-array body makes the second parse throw.
                workerresponse.RawAsJtoken = JToken.Parse(workerresponse.RawAsString);
                workerresponse.RawAsJarray = JArray.Parse(workerresponse.RawAsString);
                if (Error.GetStateCode(workerresponse.RawAsJtoken) != APIError.StateAPI.Error)
                {
                    // An empty array means none of the ids had counts and is reported as NoData.
                    if (!workerresponse.RawAsJarray.HasValues)
                    {
                        Error.StateCode = APIError.StateAPI.NoData;
                    }
                    else
                    {
                        Error.StateCode = APIError.StateAPI.Completed;
                    }
                }


                #endregion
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
    }
    #endregion

    #region LocationService API
    /// <summary>
    /// 取得Location信息
    /// </summary>
    public class LocationServiceByJiePang : API
    {
        string _longitude;
        string _latitude;
        
        public LocationServiceByJiePang(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rooturl,string Longitude,string Latitude)
            : base(progressBar,callbackVM,rooturl)
        {
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();

            _longitude=Longitude;
            _latitude=Latitude;
        }
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                NetWorker.StartGetting(this.Url);
            }
        }
        public override string Url
        {
            get
            {
                return RootUrl + "?source=YOUR_JIEPANG_SOURCE_ID&lat=" + _latitude + "&lon=" + _longitude;
            }
        }
        /// <summary>
        /// There is no try/catch here, so a parse error or a missing "items" value propagates to
        /// the caller, and no base callback is run.
        /// </summary>
        public override bool DataParse(HttpWorkerResponse response)
        {
            response.ResponseStatus = ResponseStatus.Completed;
            response.RawAsString = Encoding.UTF8.GetString(response.RawBytes, 0,
                                                response.RawBytes.Length);
            response.RawAsJobject = JObject.Parse(response.RawAsString);
            response.RawAsJarray = (JArray)response.RawAsJobject["items"];
            return false;
        }
    }
    /// <summary>
    /// 取得位置图片
    /// </summary>
    public class LocationStaticImageAPI:API
    {
        string _longitude;
        string _latitude;
        /// <summary>
        /// The map service address is fixed in the base call; only the coordinates vary.
        /// </summary>
        public LocationStaticImageAPI(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string Longitude, string Latitude)
            : base(progressBar, callbackVM, "http://ditu.google.cn/staticmap")
        {
            _longitude=Longitude;
            _latitude=Latitude;
        }
        /// <summary>
        /// Working_default is empty, so no request starts and callers must use Url themselves.
        /// </summary>
        public override void Working_default()
        {
        }
        public override string Url
        {
            get
            {
                // center and markers both take "lat,lon", latitude first, e.g. lat 39.9 and lon
                // 116.4 give "39.9,116.4".
                return RootUrl + "?&center=" + _latitude + "," + _longitude + "&zoom=13&size=450x240&markers=" + _latitude + "," + _longitude + ",red&format=jpg";
            }
        }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            return false;
        }
    }
    #endregion
}
