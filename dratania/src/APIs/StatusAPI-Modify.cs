/*
 * Builds the request URL for the status timeline and parses its responses, and also persists the
 * cached status array. DataParse decodes the UTF-8 body into JSON and stops early on an API error.
 * Otherwise it reads the "statuses" array and moves the LastID/EarlierID anchors; fetches of newer
 * statuses are also merged into _rawDataArray. Every path, including the catch, ends in
 * IsTokenExpired_ExcutQueueCallBack, so the queued callback runs whatever the outcome.
 * LoadStatusesFromSetting restores the array and its anchors, and SaveStatusesToSetting writes the
 * array back.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.Models.NetWorker;
using System.Windows;

namespace dratania.APIs
{
    public partial class StatusAPI : API
    {
        // 请求url
        public override string Url 
        {
            get
            {
                // The token is stored encoded and is decoded on each read. Key selects the
                // feature, and the count comes from the theme's refresh setting.
                return RootUrl + "?access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&feature=" + Key + "&count=" + App.MyTheme.RefreshCount;
            }
        } 

        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                workerresponse.RawAsString = System.Text.Encoding.UTF8.GetString(workerresponse.RawBytes, 0, workerresponse.RawBytes.Length);
                workerresponse.RawAsJobject = JObject.Parse(workerresponse.RawAsString);
                // On an API error the statuses array is not read, so RawAsJarray is left unset.
                if (Error.GetStateCode(workerresponse.RawAsJobject) == APIError.StateAPI.Error)
                {
                    return IsTokenExpired_ExcutQueueCallBack();
                }
                
                // A missing "statuses" key casts to null, so the HasValues check throws, and the
                // catch records that as a response error.
                workerresponse.RawAsJarray = (JArray)workerresponse.RawAsJobject["statuses"];
                if (workerresponse.RawAsJarray.HasValues)
                {
                    Error.StateCode = APIError.StateAPI.Completed;
                    if (isLast)
                    {
                        // The first element is taken as the newest, so its id becomes the since_id
                        // anchor for the next LastUrl request.
                        LastID = workerresponse.RawAsJarray[0]["id"].ToString();
                        // An empty cache means this is the first load, so the lower anchor is set
                        // as well. For example, an oldest id of 1000 gives EarlierID 999, and the
                        // next older page starts below it.
                        if (!_rawDataArray.HasValues)
                        {
                            // Array缓存为空，获取EarlierID，微博服务器不会返回id相同的微博，考虑刷新The LastStatus
                            long earlierId = workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1]["id"].ToObject<long>() - 1;
                            EarlierID = earlierId.ToString();
                        }
                        APICacheOption.UpDateApiCacheArray(_rawDataArray, workerresponse.RawAsJarray);   // 缓存全部JToken 
                    }
                    else  // 下拉微博总是变得老
                    {
                        // Older-page fetches move only the lower anchor and are not added to
                        // _rawDataArray.
                        long earlierId = workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1]["id"].ToObject<long>() - 1; // --
                        EarlierID = earlierId.ToString();
                    }
                }
                else
                {
                    // An empty page leaves both anchors unchanged.
                    Error.StateCode = APIError.StateAPI.NoData;
                }
                return IsTokenExpired_ExcutQueueCallBack();
            }
            catch (Exception e)
            {
                // Parse failures, including a body that is not JSON, are reported through the
                // response instead of being thrown.
                workerresponse.ResponseStatus = ResponseStatus.Error;
                workerresponse.ErrorException = e;
                workerresponse.ErrorMessage = e.Message;
                return IsTokenExpired_ExcutQueueCallBack();   
            }
        }

        public void LoadStatusesFromSetting(StatusesList statuses, string keySetting)
        {
            string saved = FileHelper.LoadSetting(keySetting) as string;
            if (saved != null)
            {
                // Replaces the in-memory cache entirely. A saved string that does not parse as a
                // JSON array throws here.
                _rawDataArray = JArray.Parse(saved);
                if (_rawDataArray != null && _rawDataArray.HasValues)
                {
                    // The anchors are rebuilt the same way DataParse sets them: the newest id
                    // becomes LastID, and the oldest id minus one becomes EarlierID.
                    LastID = _rawDataArray[0]["id"].ToString();
                    long earlier = _rawDataArray[_rawDataArray.Count - 1]["id"].ToObject<long>() - 1;
                    EarlierID = earlier.ToString();
                    foreach (JToken item in _rawDataArray)
                    {
                        JToken status = item;
                        // Each add is posted to the UI dispatcher. Copying item into status gives
                        // each lambda its own captured variable.
                        Deployment.Current.Dispatcher.BeginInvoke(() => statuses.Add(status));
                    }
                }
            }
        }

        public void SaveStatusesToSetting(string keySetting)
        {
            FileHelper.SaveDataToSetting(keySetting, _rawDataArray);
        }

        public void ClearRawArray()
        {
            // Clears the array in place, so any other holder of the same JArray also sees it
            // empty.
            if (_rawDataArray != null && _rawDataArray.HasValues)
            {
                _rawDataArray.Clear();
            }
        }

    }
}
