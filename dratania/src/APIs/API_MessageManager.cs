using System;
using System.Text;
using Microsoft.Phone.Controls;
using dratania.Models;
using dratania.Models.ElnonixData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dratania.Models.NetWorker;

namespace dratania.APIs
{
    #region DirectUserList
    /// <summary>
    /// Pages the private-message user list by cursor; MoreID holds the cursor for the next page and
    /// starts at "0".
    /// </summary>
    public class DirectUserList : API, IMoreInfo_API
    {
        public DirectUserList(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rootUrl)
            : base(progressBar, callbackVM, rootUrl)
        {
            // The request kind is fixed once here; every later fetch reuses this GET request and
            // only the URL changes.
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();


            _running = false;
            MoreID = "0";
        }
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                // _running blocks a second fetch while one is in flight; the base state reset is
                // expected to clear it again.
                NetWorker.StartGetting(this.Url);
            }
        }
        public override string Url
        {
            get
            {
                // The token is stored encoded and decoded on each read, so a token change on
                // CurrentUser is picked up by the next request.
                return RootUrl + "?access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&&count=20"; //count
            }
        }
        #region IMore addprominence
        public string MoreID { get; set; }
        public string MoreUrl
        {
            get
            {
                // MoreUrl builds on Url, so it carries the same token and count plus the saved
                // cursor, e.g. "...&count=20&cursor=123".
                return Url + "&cursor=" + MoreID;
            }
        }
        public void Get_More()
        {
            // _running blocks a second Get_More while a page is loading, so both do not ask for
            // the same cursor.
            if (!_running)
            {
                _running = true;
                NetWorker.StartGetting(MoreUrl);
            }
        }
        #endregion

        public override bool DataParse(HttpWorkerResponse workerresponse)
        {
            bool tempbool;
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
                    //if RawJson have user
                    if ((workerresponse.RawAsJarray = (JArray)workerresponse.RawAsJobject["user_list"]) != null)
                    {
                        // next_cursor is read only when user_list is present; if the key is
                        // missing, the indexer returns null and ToString throws, which the catch
                        // reports as an error.
                        MoreID = workerresponse.RawAsJobject["next_cursor"].ToString();
                    }


                }
                #endregion
                // The result of the base callback is held and returned after the catch as well, so
                // both paths give the caller the same kind of answer.
                tempbool = base.IsTokenExpired_ExcutQueueCallBack();


            }
            catch (Exception e)
            {
                // Any failure, including bad JSON or a missing field, ends here, and the base
                // callback still runs so queued work and the progress state move on.
                workerresponse.ResponseStatus = ResponseStatus.Error;
                workerresponse.ErrorException = e;
                workerresponse.ErrorMessage = e.Message;
                tempbool = base.IsTokenExpired_ExcutQueueCallBack();

            }
            return tempbool;   
        }
    }
    #endregion

    #region DirectMssageList
    /// <summary>
    /// Fetches one conversation with the user whose uid is in Key, paging newer messages by LastID
    /// and older ones by EarlierID.
    /// </summary>
    public class DirectMssageList : API, ILast_Earlier_API, IModify_API
    {
        public DirectMssageList(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, string rootUrl, string key)
            : base(progressBar, callbackVM, rootUrl)
        {
            NetWorker.Request = HttpWorkerRequest.CreateGetMethodRequest();
            LastID = "0";
            EarlierID = "0";
            Key = key; //是User的Uid
            _running = false;
        }
        public override void Working_default()
        {
            if (!_running)
            {
                _running = true;
                // The first load counts as a "last" fetch, so its reply sets both LastID and
                // EarlierID.
                isLast = true;
                NetWorker.StartGetting(this.Url);
            }
        }
        public override string Url
        {
            get
            {
                return RootUrl + "?access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&uid=" + this.Key + "&count=20"; //count
            }
        }
        public void Get_Last()
        {
            if (!_running)
            {
                _running = true;
                this.isLast = true;
                NetWorker.StartGetting(this.LastUrl);
            }
        }
        public void Get_Earlier()
        {
            if (!_running)
            {
                _running = true;
                this.isLast = false;
                NetWorker.StartGetting(this.EarlierUrl);
            }
        }
        #region ILast_Earlier addprominence
        public string LastID { get; set; }

        public string EarlierID { get; set; }

        /// <summary>
        /// since_id asks for messages newer than LastID, and max_id asks for messages at or below
        /// EarlierID.
        /// </summary>
        public string LastUrl { get { return Url + "&since_id=" + LastID; } }

        public string EarlierUrl { get { return Url + "&max_id=" + EarlierID; } }

        public bool isLast { get; set; }

        public bool isFirstTime { get; set; }

        public void Rest_ILast_Earlier_API()
        {
            // Only isLast is reset; LastID and EarlierID keep their values, so paging goes on from
            // the earlier position.
            isLast = false;
        }
        #endregion
        #region IModify Addprominence
        public override void RestState()
        {
            base.RestState();
            Rest_ILast_Earlier_API();
        }
        public string Key { get; set; }

        public string KeyUrl
        {
            get { return this.Url; }
        }
        #endregion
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

                    workerresponse.RawAsJarray = (JArray)workerresponse.RawAsJobject["direct_messages"];
                    // If direct_messages is missing, the cast gives null and HasValues throws, so
                    // the catch reports an error instead of NoData.
                    if (workerresponse.RawAsJarray.HasValues)
                    {

                        Error.StateCode = APIError.StateAPI.Completed;

                        if (isLast)
                        {
                            // The list is taken as newest first, so element 0 is the newest id and
                            // becomes the since_id for the next Get_Last.
                            LastID = workerresponse.RawAsJarray[0]["id"].ToString();
                            // The oldest id minus one is used so max_id does not return that
                            // message again, e.g. oldest 1005 gives EarlierID 1004; only the first
                            // load sets it, newer batches leave it below the oldest one shown.
                            long earlierid = ((JContainer)workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1])["id"].ToObject<Int64>() - 1;
                            if (EarlierID == "0")
                                EarlierID = earlierid.ToString();
                        }
                        else
                        {
                            // An earlier page only moves EarlierID; LastID stays on the newest
                            // message already loaded.
                            long earlierid = ((JContainer)workerresponse.RawAsJarray[workerresponse.RawAsJarray.Count - 1])["id"].ToObject<Int64>() - 1;
                            EarlierID = earlierid.ToString();
                        }
                    }
                    else
                    {
                        // An empty array is NoData and leaves both ids as they were, so the same
                        // page can be asked for again.
                        Error.StateCode = APIError.StateAPI.NoData;
                    }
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

}
