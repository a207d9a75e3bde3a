using System;
using System.Collections.Generic;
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
    //POST
    #region PostStringAPI
    /// <summary>
    /// 进行STRING数据传递
    /// </summary>
    public class PostStringAPI : API, IPostString_API, IGetPostContent
    {
        public PostStringAPI(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rootUrl)
            : base(progressBar, callbackVM, rootUrl)
        {
            // RequestBody is the form string set through PostData; the text accessors below read
            // it back.
            NetWorker.Request = HttpWorkerRequest.CreatePostStringRequest();
        }
        public string PostData { set { NetWorker.Request.RequestBody = value; } }
        public override void Working_default() 
        {
            if (!_running)
            {
                _running = true;
                NetWorker.StartPosting(this.Url);
            }
        }
        public override string Url
        {
            get
            {
                return RootUrl;
            }
        }
        public string GetWeiboRawTextContent()
        {
            // This assumes the text is the second &-separated field, e.g. "a=1&status=hi" gives
            // "hi"; the value is returned as stored and is not URL-decoded.
            string[] strs = NetWorker.Request.RequestBody.Split('&');//[1] is text
            if (strs.Length > 1)
            {
                int index = strs[1].IndexOf('=');
                // If the second field has no '=', IndexOf gives -1 and the whole field is
                // returned.
                return strs[1].Substring(index + 1);
            }
            return String.Empty;
        }
        public byte[] GetWeiboFileData()
        {
            return null;
        }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                #endregion
                #region Parse JSON
                workerresponse.RawAsJobject = JObject.Parse(
						   Encoding.UTF8.GetString(workerresponse.RawBytes, 0,
												   workerresponse.RawBytes.Length));

                //if Weibo Has not Error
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

    #region GetTokenAPI
    /// <summary>
    /// The state is taken from GetStateCode alone, with no Completed override, so the caller reads
    /// the token fields from RawAsJobject.
    /// </summary>
    public class GetTokenAPI : PostStringAPI
    {
        public GetTokenAPI(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rootUrl)
            : base(progressBar, callbackVM, rootUrl) { }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                #endregion
                #region Parse JSON
                workerresponse.RawAsJobject = JObject.Parse(
						   Encoding.UTF8.GetString(workerresponse.RawBytes, 0,
												   workerresponse.RawBytes.Length));
                Error.GetStateCode(workerresponse.RawAsJobject);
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

    // ELNONIX SERVICE

    #region ChannelElnonixService
    public class ChannelElnonixService:PostStringAPI
    {
        public ChannelElnonixService(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rootUrl)
            : base(progressBar, callbackVM, rootUrl) 
        {
        }

        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                #endregion
                #region Parse JSON
                workerresponse.RawAsString = Encoding.UTF8.GetString(workerresponse.RawBytes, 0, workerresponse.RawBytes.Length);
                workerresponse.RawAsJobject = JObject.Parse(workerresponse.RawAsString);
                // This check runs after JObject.Parse, so an empty body has already thrown and
                // ends in the catch instead of reaching the Error branch.
                if (workerresponse.RawAsString != null && workerresponse.RawAsString != String.Empty)
                {
                    // Only a "response" array is saved to settings under "Channel"; a non-array
                    // value makes the cast throw and is handled as an error.
                    if ((workerresponse.RawAsJarray = (JArray)workerresponse.RawAsJobject["response"]) != null)  //if Elnonix has not Error
                    {
                        FileHelper.SaveDataToSetting("Channel", workerresponse.RawAsJarray);
                        Error.StateCode = APIError.StateAPI.Completed;
                    }
                    else
                    {
                        Error.StateCode = APIError.StateAPI.NoData;
                    }
                }
                else
                {
                    Error.StateCode = APIError.StateAPI.Error;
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
    #region FeedbackElnonixService
    public class FeedbackElnonixService : PostStringAPI
    {
        public FeedbackElnonixService(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rootUrl)
            : base(progressBar, callbackVM, rootUrl) 
        {

        }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                #endregion
                #region Parse JSON
                workerresponse.RawAsString = Encoding.UTF8.GetString(workerresponse.RawBytes, 0, workerresponse.RawBytes.Length);
                workerresponse.RawAsJtoken = JToken.Parse(workerresponse.RawAsString);
                if (workerresponse.RawAsString != null && workerresponse.RawAsString != String.Empty)
                {
                    // Only the literal "ok" counts as success; a missing "response" key gives a
                    // null token, and ToString on it throws.
                    if (workerresponse.RawAsJtoken["response"].ToString() == "ok")  //if Elnonix has not Error
                    {
                        Error.StateCode = APIError.StateAPI.Completed;
                    }
                    else
                    {
                        Error.StateCode = APIError.StateAPI.Error;
                    }
                }
                else
                {
                    Error.StateCode = APIError.StateAPI.Error;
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

    #region AdElnonixService
    public class AdElnonixService:PostStringAPI
    {
        public AdElnonixService(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rootUrl)
            : base(progressBar, callbackVM, rootUrl)
        { 
        }

        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                #endregion
                #region Parse JSON
                workerresponse.RawAsString = Encoding.UTF8.GetString(workerresponse.RawBytes, 0, workerresponse.RawBytes.Length);
                workerresponse.RawAsJobject = JObject.Parse(workerresponse.RawAsString);
                if (workerresponse.RawAsString != null && workerresponse.RawAsString != String.Empty)
                {
                    // If "response" is missing, the next indexer runs on null and throws, so that
                    // case ends in the catch rather than as NoData.
                    workerresponse.RawAsJtoken = workerresponse.RawAsJobject["response"];
                    if ((workerresponse.RawAsJarray = (JArray)workerresponse.RawAsJtoken["bannerAD"]) != null)  //if Elnonix has not Error
                    {
                        Error.StateCode = APIError.StateAPI.Completed;
                    }
                    else
                    {
                        Error.StateCode = APIError.StateAPI.NoData;
                    }
                }
                else
                {
                    Error.StateCode = APIError.StateAPI.Error;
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

    #region PostFileAPI
    /// <summary>
    /// Posts one file together with form parameters; FileBytes is never set here, and the bytes
    /// travel only inside the request.
    /// </summary>
    public class PostFileAPI : API, IPostFile_API, IGetPostContent
    {
        public PostFileAPI(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rootUrl,byte[] fileBytes, string fileParameterName, List<HttpParameter> parameters)
            : base(progressBar, callbackVM, rootUrl)
        {
            this.NetWorker.Request
                = HttpWorkerRequest.CreatePostImageRequest(fileBytes, fileParameterName, parameters);
            FileParameterName = fileParameterName;
        }
        /// <summary>
        /// There is no _running guard, so each call starts a new post.
        /// </summary>
        public override void Working_default() { NetWorker.StartPosting(this.Url); }
        public byte[] FileBytes { get; set; }

        public string FileParameterName { get; private set; }

        public override string Url
        {
            get
            {
                return RootUrl;
            }
        }
        public string GetWeiboRawTextContent()
        {
            // Parameters[1] is taken to be the text field; fewer than two parameters makes the
            // index throw.
            string text = this.NetWorker.Request.Parameters[1].Value;
            if (text != null && text.Length > 0)
                return text;    //[1] is text
            return String.Empty;
        }
        public byte[] GetWeiboFileData()
        {
            return this.NetWorker.Request.FileBody;
        }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                #endregion
                #region Parse JSON
                var ro = JObject.Parse(
						   Encoding.UTF8.GetString(workerresponse.RawBytes, 0,
												   workerresponse.RawBytes.Length));
                // The parsed reply is kept only in a local, so callers get no JSON on the
                // response, only the state code.
                Error.GetStateCode(ro);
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

    #region DownLoadImageAPI
    //GET
    public class DownLoadImageSimpleAPI : API
    {
        public DownLoadImageSimpleAPI(Action<HttpWorkerResponse> callbackVM, string rooturl) : base(null, callbackVM, rooturl)
        {
            this.NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            // SetTimeOut(0) is passed to the worker for image downloads; its meaning depends on
            // the worker.
            this.NetWorker.SetTimeOut(0);
            _running = false;
        }
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                this.NetWorker.StartGetting(this.Url);
            }
        }
        public override string Url
        {
            get
            {
                return RootUrl;
            }
        }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                if (workerresponse.RawBytes.Length > 0)
                {
                    Error.StateCode = APIError.StateAPI.Completed;
                }
                else
                    Error.StateCode = APIError.StateAPI.NoData;
                #endregion
                // RestState is called here instead of the base token and queue callback, so this
                // download does not take part in the callback queue and always returns false.
                RestState();
                return false;
            }
            catch (Exception e)
            {
                workerresponse.ResponseStatus = ResponseStatus.Error;
                workerresponse.ErrorException = e;
                workerresponse.ErrorMessage = e.Message;
                RestState();
                return false;
            }
        }
    }
    /// <summary>
    /// Downloads an image into the cache folder _filePath unless a file with the derived name is
    /// already there.
    /// </summary>
    public class DownLoadImageAPI : API
    {
        /// <summary>
        /// 缓存目录
        /// </summary>
        string _filePath;
        public DownLoadImageAPI(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rooturl,string filePath)
            : base(progressBar, callbackVM, rooturl)
        {
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            _running = false;
            _filePath = filePath;
        }
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                // The cache file name comes from the URL, so the same URL always maps to the same
                // cached file.
                string fileName = RawUser.createImageName(this.Url);
                //先检查是否存在相应文件
                if (FileHelper.FileExist(_filePath, fileName))
                {
                    // On a cache hit the callback gets an empty response with state None, so the
                    // view model must load the image from disk itself.
                    Error.StateCode = APIError.StateAPI.None;
                    NetWorker.CallBackVM(new HttpWorkerResponse());
                    // The base callback is still run on a hit so the queue moves on and the
                    // running state clears just as it would after a download.
                    base.IsTokenExpired_ExcutQueueCallBack();
                }
                else
                {
                    this.NetWorker.StartGetting(this.Url);
                }
            }
        }
        public override string Url
        {
            get
            {
                return RootUrl;
            }
        }
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                #region Get Data
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                if (workerresponse.RawBytes.Length > 0)
                {
                    Error.StateCode = APIError.StateAPI.Completed;
                }
                else
                    Error.StateCode = APIError.StateAPI.NoData;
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
}
