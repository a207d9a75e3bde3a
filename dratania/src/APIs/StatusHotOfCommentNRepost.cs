/*
 * Parses hot comment or repost replies that arrive as a bare JSON array. It reuses StatusAPI for
 * the requests and the paging ids and overrides only DataParse. Each non-empty reply sets
 * EarlierID just below its last item; LastID is not changed here.
 */
using System;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using dratania.Models.NetWorker;

namespace dratania.APIs
{
    /// <summary>
    /// Hot comments or reposts, which come back as a bare JSON array instead of an object.
    /// </summary>
    public class StatusHotOfCommentNRepost : StatusAPI
    {
        public StatusHotOfCommentNRepost(
           PerformanceProgressBar progressBar,
           Action<HttpWorkerResponse> callbackVM,
           string rooturl)
            : base(progressBar, callbackVM, rooturl)
        {
        }
        #region 覆盖父类API.WorkingComleted 和NETWORKERWorkingComleted
        /// <summary>
        /// The text is parsed as a JToken because a top-level array cannot go through
        /// JObject.Parse. If the reply is an object, the as-cast leaves RawAsJarray null.
        /// </summary>
        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            try
            {
                workerresponse.ResponseStatus = ResponseStatus.Completed;
                //改变为字符串
                workerresponse.RawAsString = System.Text.Encoding.UTF8.GetString(
                    workerresponse.RawBytes, 0, workerresponse.RawBytes.Length);
                //改成JSON
                workerresponse.RawAsJtoken
                    = JToken.Parse(workerresponse.RawAsString);
                //改成JARRAY
                workerresponse.RawAsJarray
                    = workerresponse.RawAsJtoken as JArray;

                // The error check reads the token. When it passes but the reply was not an array,
                // HasValues on the null array throws and the catch path reports the error.
                if (Error.GetStateCode(workerresponse.RawAsJtoken) != APIError.StateAPI.Error)
                {
                    if (workerresponse.RawAsJarray.HasValues)
                    {
                        Error.StateCode = APIError.StateAPI.Completed;
                        // Example: if the last item has id 1000, EarlierID becomes "999" so the
                        // next max_id page starts below it.
                        Int64 idlastitem = workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1]["id"].ToObject<Int64>();
                        //保存最后一条
                        EarlierID = (idlastitem - 1).ToString();
                    }
                    else
                    {
                        // An empty array leaves EarlierID unchanged, so the next older request
                        // repeats the same max_id.
                        Error.StateCode = APIError.StateAPI.NoData;
                    }
                }
                return base.IsTokenExpired_ExcutQueueCallBack();
            }
            catch (Exception err)
            {
                // Failures keep EarlierID as it was and still end through the same callback as
                // success.
                workerresponse.ResponseStatus = ResponseStatus.Error;
                workerresponse.ErrorException = err;
                workerresponse.ErrorMessage = err.Message;
                return base.IsTokenExpired_ExcutQueueCallBack();
            }

        }
        #endregion       

    }
}
