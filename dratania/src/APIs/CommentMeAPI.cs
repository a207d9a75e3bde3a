/*
 * Fetches the current user's comment list in pages of 20. It tracks the newest id (LastID) and an
 * older-page boundary (EarlierID), so later calls can ask for newer items via since_id or older
 * ones via max_id. Working_default, Get_Last and Get_Earlier each set isLast to mark which
 * direction is in flight, then start a GET. When the reply arrives, DataParse reads isLast to
 * decide which id to move. Newest-page replies are also merged into _rawDataArray, which can be
 * saved to settings and restored, and restoring recomputes both ids from the stored array.
 */
using System;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;

namespace dratania.APIs
{
    public class CommentMeAPI : API, ILast_Earlier_API
    {
        /// <summary>
        /// Cached comments, newest first as the id logic assumes. Newest-page replies and
        /// LoadStatusesFromSetting fill it, and SaveStatusesToSetting writes it out.
        /// </summary>
        private JArray _rawDataArray;

        public CommentMeAPI(
            PerformanceProgressBar progressBar,
            Action<HttpWorkerResponse> callbackVM,
            string rootUrl)
            : base(progressBar, callbackVM, rootUrl)
        {
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            _rawDataArray = new JArray();
            // "0" marks that no page has been read yet; Working_default checks it to choose
            // between the plain Url and LastUrl.
            LastID = "0";
            EarlierID = "0";
        }
        #region 实现接口IAPI
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                isLast = true;
                // With no id yet the first page is fetched; afterwards only comments newer than
                // LastID are requested.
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
        #endregion

        #region 扩展属性
        /// <summary>
        /// Besides the base reset, isLast is cleared through Rest_ILast_Earlier_API.
        /// </summary>
        public override void RestState()
        {
            base.RestState();
            this.Rest_ILast_Earlier_API();
        }

        /// <summary>
        /// Both ids go back to "0" only when no request is in flight, and RestState runs in either
        /// case. After a full reset the next Working_default starts again from the first page.
        /// </summary>
        public void ResetAll()
        {
            if (!_running)
            {
                LastID = "0";
                EarlierID = "0";
            }
            RestState();
        }
        #endregion
        #region 实现接口ILast_Earlier_API
        public void Get_Last()
        {
            if (!_running)
            {
                _running = true;
                isLast = true;
                NetWorker.StartGetting(LastUrl);
            }
        }

        public void Get_Earlier()
        {
            if (!_running)
            {
                _running = true;
                // isLast false makes DataParse move only EarlierID and leaves _rawDataArray
                // untouched.
                isLast = false;
                NetWorker.StartGetting(EarlierUrl);
            }
        }

        public string LastID { get; set; }
        public string EarlierID { get; set; }
        public string EarlierUrl
        {
            get
            {
                // Example: EarlierID "480" gives Url + "&max_id=480&count=20".
                return this.Url + "&max_id=" + EarlierID
                    + "&count=" + 20;
            }
        }
        public string LastUrl
        {
            get
            {
                return this.Url + "&since_id=" + LastID
                    + "&count=" + 20;
            }
        }
        public override string Url
        {
            get
            {
                return RootUrl
                    + "?access_token=" + (App.Accounts.CurrentUser.Token).Decode()
                    + "&count=" + 20;
            }
        }

        public bool isLast { get; set; }

        public bool isFirstTime { get; set; }
        public void Rest_ILast_Earlier_API()
        {
            isLast = false;
        }
        #endregion
        #region 实现接口API
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                // The whole body is decoded as UTF-8 and parsed as one JSON object; malformed text
                // throws and is reported through the catch block.
                JObject tempJObject = JObject.Parse(
                    System.Text.Encoding.UTF8.GetString(
                    workerresponse.RawBytes, 0, workerresponse.RawBytes.Length));

                // On an API error reply neither the ids nor the cache change; the callback still
                // runs below.
                if (Error.GetStateCode(tempJObject) != APIError.StateAPI.Error)
                {
                    // A reply lacking "comments" yields null here, so the HasValues check throws
                    // and the catch marks the response as an error.
                    workerresponse.RawAsJarray = (JArray)tempJObject["comments"];

                    //具体操纵数据列表
                    if (workerresponse.RawAsJarray.HasValues)
                    {
                        Error.StateCode = APIError.StateAPI.Completed;
                        if (isLast)
                        {
                            // The newest id is the first element. Example: reply ids 500 down to
                            // 481 set LastID to "500".
                            LastID = (workerresponse.RawAsJarray[0]["id"]).ToString();
                            // The oldest id of this page sets the older boundary only while
                            // nothing is cached yet. With 481 as the last id, EarlierID becomes
                            // "480"; later newest-page replies leave EarlierID alone.
                            if (!_rawDataArray.HasValues)
                            {
                                Int64 idlastitem = workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1]["id"].ToObject<Int64>();
                                EarlierID = (idlastitem - 1).ToString();
                            }
                            APICacheOption.UpDateApiCacheArray(_rawDataArray, workerresponse.RawAsJarray);
                        }
                        else
                        {
                            // An older page moves only the lower boundary, to one below its oldest
                            // id.
                            Int64 idlastitem = workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1]["id"].ToObject<Int64>();
                            EarlierID = (idlastitem - 1).ToString();
                        }
                    }
                    else
                    {
                        // An empty array leaves both ids as they were.
                        Error.StateCode = APIError.StateAPI.NoData;
                    }

                }
                // The success, API-error and exception paths all finish through this same base
                // call, whose result is returned.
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

        #region 扩展方法

        public void LoadStatusesFromSetting(CommentList comments, string keySetting)
        {
            // A missing key or a non-string value gives null and leaves the current cache and ids
            // untouched.
            string data = dratania.Models.FileHelper.LoadSetting(keySetting) as string;
            if (data != null)
            {
                // Replaces the cache outright; stored text that is not a JSON array makes
                // JArray.Parse throw to the caller.
                _rawDataArray = JArray.Parse(data);
                if (_rawDataArray != null && _rawDataArray.HasValues)
                {
                    // Ids are recomputed as in DataParse so the next fetch continues from the
                    // restored list.
                    LastID = (_rawDataArray[0]["id"]).ToString();
                    Int64 idlastitem = _rawDataArray[_rawDataArray.Count - 1]["id"].ToObject<Int64>();
                    EarlierID = (idlastitem - 1).ToString();
                    foreach (var item in _rawDataArray)
                    {
                        comments.Add(item);
                    }
                }
            }
        }
        public void SaveStatusesToSetting(string keySetting)
        {
            FileHelper.SaveDataToSetting(keySetting, _rawDataArray);
        }

        /// <summary>
        /// Empties the cache in place; LastID and EarlierID keep their values.
        /// </summary>
        public void ClearRawArray()
        {
            if (this._rawDataArray != null && this._rawDataArray.HasValues)
            {
                _rawDataArray.Clear();
            }
        }
        #endregion
    }
}
