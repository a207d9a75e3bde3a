/*
 * Sends one HTTP GET or POST through HttpWebRequest's Begin/End asynchronous calls. The outcome
 * comes back through a single callback as an HttpWorkerResponse with status Completed, TimeOut,
 * Aborted or Error. A POST can carry a url-encoded form, a raw body, or a multipart JPEG upload.
 * StartWorking picks the path, ConfigureAsyncWebRequest builds the request, the DispatcherTimer
 * set by TimeOutSpan is started, and ResponseCallback reads the reply through GetRawResponseAsync
 * and ExtractResponseData. The field _timeoutState is shared across threads and replaced for each
 * request. TimeoutCallback flags it and aborts the request, and setting CancelWork aborts it
 * without the flag, so the callbacks can tell a timeout from a cancel.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Phone.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;
using dratania.Models.NetWorker;

namespace dratania.Models.NetWorker
{
    /// <summary>
    ///     HttpWorker support "GET"/"POST" http worker methods
    /// </summary>
    public class HttpWorker
    {
        #region Post Params

        /// <summary>
        /// The same boundary appears in the Content-Type header and between every multipart part,
        /// so the two must match.
        /// </summary>
        private const string Boundary = "-----------------------------324046705206269e";
        private const string Prefix = "--";
        /// <summary>
        /// Multipart bodies separate their header lines and parts with CRLF.
        /// </summary>
        private const string NewLine = "\r\n";

        #endregion

        #region private vars

        private static readonly System.Text.Encoding _defaultEncoding = System.Text.Encoding.UTF8;
        private string _url;
        /// <summary>
        /// Starts as an empty instance so that CancelWork and ResetWork can touch it before any
        /// request has been made. Each request replaces it with one that holds its HttpWebRequest.
        /// </summary>
        private TimeOutState _timeoutState = new TimeOutState();

        /// <summary>
        /// TimeOut is set by the timer tick on the dispatcher thread and read by the request
        /// callbacks on other threads. RequestHandle is the request that a timeout or cancel
        /// aborts.
        /// </summary>
        private class TimeOutState
        {
            public bool TimeOut
            { get; set; }
            public HttpWebRequest RequestHandle
            { get; set; }
            public TimeOutState()
            {
            }
        }

        private bool _cancelWork = false;

        /// <summary>
        /// This is null until TimeOutSpan is set. Without it, StartTimer does nothing and a request
        /// has no time limit.
        /// </summary>
        private DispatcherTimer _timer;

        #endregion

        /// <summary>
        /// Mobile broadband (GSM or CDMA) maps to Mobile, Ethernet and 802.11 map to Wifi, any
        /// other interface type maps to Other, and None is returned when no network is available.
        /// </summary>
        public static NetWorkType NetWorkType()
        {
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                switch (NetworkInterface.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.MobileBroadbandGsm:
                    case NetworkInterfaceType.MobileBroadbandCdma:
                        return dratania.Models.NetWorker.NetWorkType.Mobile;
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.Wireless80211:
                        return dratania.Models.NetWorker.NetWorkType.Wifi;
                    default:
                        return dratania.Models.NetWorker.NetWorkType.Other;
                }
            }
            else
                return Models.NetWorker.NetWorkType.None;
        }

        // Check whether a network is available
        public static bool NetWorkAvailable()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        #region CTOR

        /// <summary>
        ///     ctor
        /// </summary>
        public HttpWorker()
        {

            CancelWork = false;
        }

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="url">url string required</param>
        public HttpWorker(string url)
            : this()
        {
            Url = url;
        }

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="url">url required</param>
        /// <param name="timeSpan">timeout second required</param>
        public HttpWorker(string url, int timeSpan)
            : this(url)
        {
            // The value is in seconds, and setting it creates the timer that every later request
            // uses.
            TimeOutSpan = timeSpan;
        }

        #endregion

        #region GET/POST Startworking implement

        /// <summary>
        /// Only Get and Post are handled. For any other method value, nothing is sent and the
        /// callback is never called.
        /// </summary>
        public void StartWorking(HttpWorkerRequest workrequest, Action<HttpWorkerResponse> callback)
        {
            if (workrequest.Method == Method.Get)
            {
                // Adds "&" and the current Unix seconds so that repeated GETs carry distinct URLs.
                // The Url property itself is changed, so a second GET on the same worker adds
                // another stamp.
                Url = String.Concat(Url, "&", GetTimeStamp());
                GetMethodStartWorking(workrequest, callback);
            }
            if (workrequest.Method == Method.Post)
            {
                PostMethodStartWorking(workrequest, callback);
            }
        }

        #endregion

        #region Method GET Start

        private void GetMethodStartWorking(HttpWorkerRequest workrequest, Action<HttpWorkerResponse> callback)
        {
            HttpWebRequest gethandle = null;
            try
            {
                gethandle = ConfigureAsyncWebRequest(workrequest, "GET");

                // The state is replaced before the request starts, so the timer and
                // ResponseCallback see this request and a fresh TimeOut flag.
                _timeoutState = new TimeOutState { RequestHandle = gethandle };

                // The request is passed as the async state so GetRawResponseAsync can call
                // EndGetResponse on it.
                gethandle.BeginGetResponse(result => ResponseCallback(result, callback), gethandle);

                StartTimer();
            }
            catch (Exception ex)
            {
                ExecuteCallback(new HttpWorkerResponse
                {
                    ErrorMessage = ex.Message,
                    ErrorException = ex,
                    ResponseStatus = ResponseStatus.Error
                }, callback);
            }
        }

        #endregion

        #region Method POST Start

        private void PostMethodStartWorking(HttpWorkerRequest workrequest, Action<HttpWorkerResponse> callback)
        {
            HttpWebRequest posthandler = null;
            try
            {
                // The content type is set in PreparePostBody before the request stream is asked
                // for, since headers cannot be changed once the body is being written.
                posthandler = ConfigureAsyncWebRequest(workrequest, "POST");

                // prepare body content if necessary
                PreparePostBody(posthandler, workrequest);

                WriteRequestBodyAsync(posthandler, workrequest, callback);
            }
            catch (Exception e)
            {
                ExecuteCallback(new HttpWorkerResponse
                {
                    ErrorException = e,
                    ErrorMessage = e.Message,
                    ResponseStatus = ResponseStatus.Error
                }, callback);
            }
        }

        // configure webrequest
        private void PreparePostBody(HttpWebRequest webRequest, HttpWorkerRequest workrequest)
        {
            // Files make a multipart body that carries the parameters too; otherwise parameters
            // replace RequestBody, url-encoded.
            if (workrequest.HasFiles)
            {
                webRequest.ContentType = GetMultipartFormContentType();
            }
            else if (workrequest.HasParameters)
            {
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // The encoded string replaces any RequestBody that was already set, and that
                // string is later written by WriteStringTo.
                workrequest.RequestBody = EncodeParameters(workrequest.Parameters);
            }
            else if (workrequest.HasBody)
            {
                webRequest.ContentType = "application/x-www-form-urlencoded";
            }
        }

        // encode post method params
        private string EncodeParameters(System.Collections.Generic.IList<HttpParameter> parameters)
        {
            System.Text.StringBuilder data = new System.Text.StringBuilder();

            foreach (HttpParameter parameter in parameters)
            {
                if (data.Length > 1)
                {
                    data.Append("&");
                }
                data.AppendFormat("{0}={1}", parameter.Name.UrlEncode(), parameter.Value.UrlEncode());
            }

            return data.ToString();
        }

        // Write RequestBody Async
        private void WriteRequestBodyAsync(HttpWebRequest webRequest, HttpWorkerRequest workrequest, Action<HttpWorkerResponse> callback)
        {
            // The timer started below covers both getting the request stream and the response,
            // because only ResponseCallback stops it.
            _timeoutState = new TimeOutState { RequestHandle = webRequest };
            // write postData as body to the stream
            if (workrequest.HasFiles || workrequest.HasBody)
            {
                webRequest.BeginGetRequestStream(result =>
                {
                    RequestStreamCallback(result, workrequest, callback);
                }, webRequest);

                StartTimer();
            }
            else
            {
                // Nothing to write: the request goes out as it is.
                webRequest.BeginGetResponse(responseResult =>
                {
                    ResponseCallback(responseResult, callback);
                }, webRequest);

                StartTimer();
            }
        }

        // Request stream callback
        private void RequestStreamCallback(IAsyncResult result, HttpWorkerRequest workrequest, Action<HttpWorkerResponse> callback)
        {
            HttpWebRequest webRequest = result.AsyncState as HttpWebRequest;

            // A timeout that fires while the stream is being obtained is reported as TimeOut, and
            // nothing is written.
            if (_timeoutState.TimeOut)
            {
                HttpWorkerResponse response = new HttpWorkerResponse { ResponseStatus = ResponseStatus.TimeOut };
                ExecuteCallback(response, callback);
                return;
            }
            try
            {
                using (Stream postDataStream = webRequest.EndGetRequestStream(result))
                {
                    if (workrequest.HasFiles)
                    {
                        // write multi-part body content
                        WriteMultipartFormData(postDataStream, workrequest);
                    }
                    else
                    {
                        WriteStringTo(postDataStream, workrequest.RequestBody);
                    }
                }
            }
            catch (WebException requestLostEx)
            {
                // aborted by canacel,will not work
                if (requestLostEx.Status == WebExceptionStatus.RequestCanceled)
                {
                    // cancel the beginresponse right now
                    HttpWorkerResponse response = new HttpWorkerResponse { ResponseStatus = ResponseStatus.Aborted };
                    ExecuteCallback(response, callback);
                    return;
                }
                ExecuteCallback(new HttpWorkerResponse { ErrorException = requestLostEx, ErrorMessage = requestLostEx.Message, ResponseStatus = ResponseStatus.Error }, callback);
                return;
            }
            catch (Exception ex)
            {
                HttpWorkerResponse response = new HttpWorkerResponse
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message,
                    ResponseStatus = ResponseStatus.Error
                };
                ExecuteCallback(response, callback);
                return;
            }

            // The response is requested only after the using block has closed the stream, so the
            // body is complete before it is sent.
            webRequest.BeginGetResponse(responseResult =>
            {
                ResponseCallback(responseResult, callback);
            }, webRequest);
        }

        // write string as http body content
        private void WriteStringTo(Stream stream, string data)
        {
            byte[] bytes = _defaultEncoding.GetBytes(data);
            stream.Write(bytes, 0, bytes.Length);
        }

        private void WriteMultipartFormData(Stream stream, HttpWorkerRequest workRequest)
        {
            // prepare requeststream body
            byte[] buffer = BuildPostData(workRequest);

            // Writes the body in 1024-byte chunks. A 2500-byte body goes out as 1024, 1024 and 452
            // bytes.
            for (int offset = 0; offset < buffer.Length; offset += 1024)
            {
                stream.Write(buffer,
                    offset,
                    ((offset + 1024) < buffer.Length) ? 1024 : (buffer.Length - offset)
                    );
            }
            stream.Close();
        }
        private string GetMultipartFormContentType()
        {
            return string.Format("multipart/form-data; boundary={0}", Boundary);
        }

        /// <summary>
        /// Lays out one text part per parameter, then one file part named by FileParameterName with
        /// the fixed file name and JPEG type, then the raw FileBody bytes, then the closing
        /// boundary with its trailing "--". Parameter values are written as they are, without
        /// encoding.
        /// </summary>
        private byte[] BuildPostData(HttpWorkerRequest workerRequest)
        {
            System.Text.StringBuilder sbPostData = new System.Text.StringBuilder();

            foreach (HttpParameter param in workerRequest.Parameters)
            {
                sbPostData.Append(Prefix).Append(Boundary).Append(NewLine);
                sbPostData.Append("Content-Disposition: form-data; name=\"" + param.Name + "\"");
                sbPostData.Append(NewLine);
                sbPostData.Append(NewLine);
                sbPostData.Append(param.Value);
                sbPostData.Append(NewLine);
            }

            string FormItemFileName = "ImageUpload.jpg";
            // The closing quote and ";" are part of the name, so "filename=" can follow directly
            // in the Content-Disposition line.
            string FormItemParamName = "\"" + workerRequest.FileParameterName + "\";";
            string FormItemContentType = "image/jpeg";

            sbPostData.Append(Prefix).Append(Boundary).Append(NewLine);
            sbPostData.Append("Content-Disposition: form-data; ")
                .Append("name=")
                .Append(FormItemParamName)
                .Append("filename=\"")
                .Append(FormItemFileName)
                .Append("\"")
                .Append(NewLine);
            sbPostData.Append("Content-Type: ")
                .Append(FormItemContentType)
                .Append(NewLine)
                .Append(NewLine);

            byte[] itemBeginTemplateBytes = _defaultEncoding.GetBytes(sbPostData.ToString());

            byte[] requestBodyBytes = workerRequest.FileBody;

            byte[] itemEndingBytes = _defaultEncoding.GetBytes(NewLine + Prefix + Boundary + Prefix + NewLine);

            // The three pieces are joined with Buffer.BlockCopy because the file bytes are binary
            // and cannot pass through the StringBuilder.
            byte[] bytes = new byte[itemBeginTemplateBytes.Length + requestBodyBytes.Length + itemEndingBytes.Length];
            System.Buffer.BlockCopy(itemBeginTemplateBytes, 0, bytes, 0, itemBeginTemplateBytes.Length);
            System.Buffer.BlockCopy(requestBodyBytes, 0, bytes, itemBeginTemplateBytes.Length, requestBodyBytes.Length);
            System.Buffer.BlockCopy(itemEndingBytes, 0, bytes, itemBeginTemplateBytes.Length + requestBodyBytes.Length, itemEndingBytes.Length);

            return bytes;
        }
        private void ResetBoundaryString()
        {
        }

        #endregion

        #region ConfigureAsyncWebRequest

        // create async webrequest and configure headers
        private HttpWebRequest ConfigureAsyncWebRequest(HttpWorkerRequest workrequest, string method)
        {
            // DRATANIA_SERVER (e.g. http://127.0.0.1:5080) replaces the scheme, host and port of every request URL.
            string server = Environment.GetEnvironmentVariable("DRATANIA_SERVER");
            HttpWebRequest webrequest = (HttpWebRequest)HttpWebRequest.Create(string.IsNullOrEmpty(server) ? Url : server.TrimEnd('/') + new Uri(Url).PathAndQuery);  
            webrequest.Method = method;
            AppendHeaders(webrequest, workrequest);
            return webrequest;
        }

        // append http request headers
        private void AppendHeaders(HttpWebRequest webrequest, HttpWorkerRequest workerRequest)
        {
            // The Headers indexer replaces any earlier value with the same name, so a later
            // duplicate header wins.
            if (workerRequest.Headers.Count > 0)
            {
                foreach (HttpHeader header in workerRequest.Headers)
                {
                    webrequest.Headers[header.Name] = header.Value;
                }
            }
        }

        #endregion

        #region ResponseCallback Implement

        // receive responsedata from server
        private void ResponseCallback(IAsyncResult result, Action<HttpWorkerResponse> callback)
        {
            HttpWorkerResponse workerResponse = new HttpWorkerResponse();
            try
            {
                // The timeout check comes first: TimeoutCallback aborts the request, so
                // EndGetResponse would otherwise report RequestCanceled and the caller would see
                // Aborted instead of TimeOut.
                if (_timeoutState.TimeOut)
                {
                    workerResponse.ResponseStatus = ResponseStatus.TimeOut;
                    ExecuteCallback(workerResponse, callback);
                    return;
                }
                // reset timeout state
                StopTimer();
                GetRawResponseAsync(result, webResponse =>
                {
                    ExtractResponseData(workerResponse, webResponse);
                    ExecuteCallback(workerResponse, callback);
                });
            }
            catch (WebException webEx)
            {
                // request abort hook
                if (webEx.Status == WebExceptionStatus.RequestCanceled)
                {
                    workerResponse.ResponseStatus = ResponseStatus.Aborted;
                    ExecuteCallback(workerResponse, callback);
                    return;
                }
                workerResponse.ResponseStatus = ResponseStatus.Error;
                workerResponse.ErrorException = webEx;
                workerResponse.ErrorMessage = webEx.Message;
                ExecuteCallback(workerResponse, callback);
            }
            catch (Exception ex)
            {
                workerResponse.ResponseStatus = ResponseStatus.Error;
                workerResponse.ErrorException = ex;
                workerResponse.ErrorMessage = ex.Message;
                ExecuteCallback(workerResponse, callback);
            }
        }

        // Get raw async response;
        private static void GetRawResponseAsync(IAsyncResult result, Action<HttpWebResponse> callback)
        {
            HttpWebResponse webresponse = null;

            try
            {
                webresponse = ((HttpWebRequest)result.AsyncState).EndGetResponse(result) as HttpWebResponse;
            }
            catch (WebException webEx)
            {
                // if req abort;need to flow callback
                if (webEx.Status == WebExceptionStatus.RequestCanceled)
                {
                    // Rethrown so that ResponseCallback's WebException handler can report Aborted.
                    throw webEx;
                }
                if (webEx.Response is HttpWebResponse)
                {
                    webresponse = webEx.Response as HttpWebResponse;
                }
                else
                {
                    // No HTTP response (no connection): ResponseCallback reports the error.
                    throw;
                }
            }

            callback.Invoke(webresponse);
            webresponse.Close();
        }

        #endregion

        #region ExecuteCallback same as commonHandle resp and extractResp content

        /// <summary>
        /// Reads the whole body as bytes and marks the response Completed whatever the HTTP status.
        /// UrlSource is ResponseUri, which can differ from the request URL after a redirect.
        /// </summary>
        private static void ExtractResponseData(HttpWorkerResponse wResponse, HttpWebResponse webresponse)
        {
            using (webresponse)
            {
                wResponse.RawBytes = webresponse.GetResponseStream().ReadAsBytes();
                wResponse.ResponseStatus = ResponseStatus.Completed;
                wResponse.StatusCode = webresponse.StatusCode;
                wResponse.UrlSource = webresponse.ResponseUri.ToString();
                webresponse.Close();
            }
        }

        #endregion

        #region ExtractResponseData as string

        private static void ExtractResponseString(HttpWorkerResponse wResponse, HttpWebResponse webresponse)
        {
            using (webresponse)
            {
                wResponse.RawAsString = webresponse.GetResponseStream().ReadAsStrig();
                wResponse.ResponseStatus = ResponseStatus.Completed;
                wResponse.StatusCode = webresponse.StatusCode;
                webresponse.Close();
            }
        }

        #endregion

        #region ExecuteCommonCallback for executing callback

        /// <summary>
        /// The callback runs on whichever thread reached this point, which for completed requests
        /// is the thread of the asynchronous callback rather than the UI thread. Callers that touch
        /// UI must marshal the call themselves.
        /// </summary>
        private static void ExecuteCallback(HttpWorkerResponse workerresponse, Action<HttpWorkerResponse> callback)
        {
            callback.Invoke(workerresponse);
        }

        #endregion

        #region Timer Methods

        // start timer callback
        private void StartTimer()
        {
            // Runs on the thread that called StartWorking. A request started without TimeOutSpan
            // having been set runs with no timer.
            if (_timer != null)
            {
                _timer.Start();
            }
        }

        // stop timer
        private void StopTimer()
        {
            // The stop is posted to Deployment.Current.Dispatcher because StopTimer is called from
            // request callbacks that run off that dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
             {
                 if (_timer != null)
                 {
                     _timer.Stop();
                 }
             });
        }

        // timeout callback
        private void TimeoutCallback(object sender, EventArgs timeout)
        {
            // The timer is stopped first so it fires once per request. The flag is set before
            // Abort, so the RequestCanceled errors that follow are reported as TimeOut.
            _timer.Stop();
            if (_timeoutState == null)
            {
                return;
            }
            lock (_timeoutState)
            {
                _timeoutState.TimeOut = true;
            }
            if (_timeoutState.RequestHandle != null)
            {
                _timeoutState.RequestHandle.Abort();
            }
        }

        #endregion

        #region public properties

        /// <summary>
        ///     Request url
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        ///     Cancel working immenditily
        /// </summary>
        public bool CancelWork
        {
            get { return _cancelWork; }
            // Setting true stops the timer and aborts the request in flight, which the pending
            // callback then reports as Aborted. Setting false only stores the flag.
            set
            {
                _cancelWork = value;
                if (_cancelWork)
                {
                    StopTimer();
                    if (_timeoutState.RequestHandle != null)
                    {
                        _timeoutState.RequestHandle.Abort();
                    }
                }
            }
        }

        /// <summary>
        ///     Reset Reset worker ; cancel last action and clear work vars
        /// </summary>
        public void ResetWork()
        {
            // Each new request creates a fresh TimeOutState anyway, so clearing TimeOut here
            // affects only the state object already in place.
            CancelWork = false;
            _timeoutState.TimeOut = false;
        }

        /// <summary>
        ///     Current interval in seconds
        /// </summary>
        public int TimeOutSpan
        {
            get
            {
                // Reports whole seconds. With no timer set, it returns 0.
                if (_timer != null)
                    return (int)_timer.Interval.TotalSeconds;
                else
                    return 0;
            }
            set
            {
                try
                {
                    // Each set makes a new timer; the old one is stopped and unhooked first (as
                    // StartTimer starts it, on the calling thread), so it cannot fire any more.
                    if (_timer != null)
                    {
                        _timer.Stop();
                        _timer.Tick -= TimeoutCallback;
                    }
                    // For example, a value of 30 gives a 30-second interval, measured from the
                    // StartTimer call that follows each request's Begin call.
                    _timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, value) };
                    _timer.Tick += TimeoutCallback;
                }
                catch
                {
                }
            }
        }

        #endregion

        #region DateTime ext method

        public static String GetTimeStamp()
        {
            // Convert.ToInt64 rounds the elapsed seconds to the nearest whole number rather than
            // truncating, so 10.6 seconds gives 11.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
        #endregion
    }

}
