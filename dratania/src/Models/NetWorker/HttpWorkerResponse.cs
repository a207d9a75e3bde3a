/*
 * Holds the outcome of one HTTP request: the status code, any error text or exception, the raw
 * body bytes, the body as a string and as parsed JSON, and the source URL. ResponseStatus starts
 * as None and is then derived from StatusCode whenever StatusCode is set, though it can still be
 * overwritten directly afterwards.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;

namespace dratania.Models.NetWorker
{
    public class HttpWorkerResponse
    {
        #region Private Vars
        private HttpStatusCode _statusCode;
        #endregion

        public HttpWorkerResponse()
        {
            this.ResponseStatus = ResponseStatus.None;
        }

        public ResponseStatus ResponseStatus { get; set; }

        public HttpStatusCode StatusCode
        {
            get
            {
                return _statusCode;
            }
            set
            {
                _statusCode = value;
                // Only 200 counts as success, so a 201 or 204 reply is marked Error just like a
                // 404 or a 500.
                if (_statusCode == HttpStatusCode.OK) //Success Mean
                {
                    this.ResponseStatus = ResponseStatus.Completed;
                }
                else
                {
                    this.ResponseStatus = ResponseStatus.Error;
                }
            }
        }

        public string ErrorMessage { get; set; }
        public Exception ErrorException { get; set; }
        public byte[] RawBytes { get; set; }

        /// <summary>
        /// These are independent slots with no link between them; whichever code fills the response
        /// decides which body forms are set, and the others stay null.
        /// </summary>
        public string RawAsString { get; set; }
        public JObject RawAsJobject { get; set; }
        public JToken RawAsJtoken { get; set; }
        public JArray RawAsJarray { get; set; }

        public string UrlSource { get; set; }
    }
}
