/*
 * View model for one channel's status list. Init chooses a fetcher by ChannelInfo.type, points the
 * list's ToBottom hook at that fetcher's next-page method, and starts the first request; it then
 * also starts a channel-info request. Each completion callback appends the returned statuses to
 * Status only when both the transport and the API state are Completed. The callback then resets
 * its fetcher so later requests can start. Dispose clears the statuses and drops the channel info.
 */
using dratania.Models;
using dratania.Models.NetWorker;
using dratania.APIs;
using CaldeVia;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;

namespace dratania.ViewModels
{
    public class ChannelDetailViewModel
    {
        private StatusOfUserBatch _getStatus; 
        private StatusHotOfCommentNRepost _getWeeklyCommentsOrDailyRepost;
        private StatusOfTopic _getTopic;
        private ChannelElnonixService _getChannelInfo;
        public StatusesListManualDownloadImage Status { get; private set; }
        public SensoryListBox StatusList { get; private set; }
        public ChannelItem ChannelInfo { get; private set; }
        public PerformanceProgressBar ProgressBar { get; private set; }
        public ChannelDetailViewModel()
        {
            // Status images are cached under \Cache\StatusImage at the middle size; the GIF
            // channel switches to thumbnails in Init.
            Status = new StatusesListManualDownloadImage("\\Cache\\StatusImage", StatusPicSize.middle);
            _getChannelInfo = new ChannelElnonixService(null, OnGetChannelCompleted, "http://channel-server.example/v1/channelinfo");
            // The post body is set once here and reused for every channel-info request.
            _getChannelInfo.PostData = "weicoversion=9&subversion=100";
        }

        public void Init(ChannelItem info, SensoryListBox list, PerformanceProgressBar progressbar)
        {
            ChannelInfo = info;
            StatusList = list;
            ProgressBar = progressbar;
                    
                // An unknown type starts no status fetch and leaves ToBottom unchanged, but the
                // channel-info request below still runs.
                switch (ChannelInfo.type)
                {
                    
                    case "weibo":
                        // Compared against a fixed display name; only that channel switches to
                        // thumbnail images.
                        if (ChannelInfo.name == "GIF动画")
                        {
                            Status.PicSize = dratania.Models.StatusPicSize.thumbnail;
                        }
                        _getStatus = new StatusOfUserBatch(ProgressBar, OnGetStatusCompleted, SystemInfo.ElnonixApiRoot_UserTimeline_Batch);
                        // URL-encoded because StatusOfUserBatch.Url appends Key directly as the
                        // uids value.
                        _getStatus.Key = Extension.UrlEncode(info.uids);
                        // Scrolling to the bottom asks this fetcher for its next page.
                        StatusList.ToBottom = _getStatus.Get_More;
                        _getStatus.Working_default();
                        break;
                    case "repost":
                        _getWeeklyCommentsOrDailyRepost = new StatusHotOfCommentNRepost(ProgressBar, OnGetCommentNRepostCompleted, SystemInfo.ElnonixApiRoot_StatuesHot_Repost);
                        // Repost and comment channels share one fetcher field and callback and
                        // differ only in root URL.
                        StatusList.ToBottom = _getWeeklyCommentsOrDailyRepost.Get_Earlier;
                        _getWeeklyCommentsOrDailyRepost.Working_default();
                        break;
                    case "comment":
                        _getWeeklyCommentsOrDailyRepost = new StatusHotOfCommentNRepost(ProgressBar, OnGetCommentNRepostCompleted, SystemInfo.ElnonixApiRoot_StatuesHot_Comment);
                        StatusList.ToBottom = _getWeeklyCommentsOrDailyRepost.Get_Earlier;
                        _getWeeklyCommentsOrDailyRepost.Working_default();
                        break;
                    case "topic":
                        _getTopic = new StatusOfTopic(ProgressBar, OnGetTopicCompleted, SystemInfo.ElnonixApiRoot_Topic);
                        // The topic comes from the channel description and is URL-encoded before
                        // use as Key.
                        _getTopic.Key = Extension.UrlEncode(info.description);
                        StatusList.ToBottom = _getTopic.Get_More;
                        _getTopic.Working_default();
                        break;
                    default:
                        break;
                }

                // Runs for every type, after the status fetch has started. Its callback only
                // resets the service, so the response is not used here.
                _getChannelInfo.Working_default();
        }

        /// <summary>
        /// Clears the shown statuses and the channel; the fetchers, list and progress bar
        /// references are kept.
        /// </summary>
        public void Dispose()
        {
            Status.Clear();
            ChannelInfo = null;
        }

        private void OnGetStatusCompleted(HttpWorkerResponse response)
        {
            // Both checks are needed because a transport success can still carry an API error or
            // an empty page (NoData), and neither adds anything.
            if (response.ResponseStatus == ResponseStatus.Completed && _getStatus.Error.StateCode == APIError.StateAPI.Completed)
            {
                Status.Add(response.RawAsJarray);
            }
            // Reset on every outcome; without it _running stays true and later Working_default
            // calls are ignored.
            _getStatus.RestState();
        }

         private void OnGetCommentNRepostCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && _getWeeklyCommentsOrDailyRepost.Error.StateCode == APIError.StateAPI.Completed)
            {
                Status.Add(response.RawAsJarray);
            }
            _getWeeklyCommentsOrDailyRepost.RestState();
        }

        
        private void OnGetTopicCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && _getTopic.Error.StateCode == APIError.StateAPI.Completed)
            {
                Status.Add(response.RawAsJarray);
            }
            _getTopic.RestState();
        }

        public void OnGetChannelCompleted(HttpWorkerResponse response)
        {
            _getChannelInfo.RestState();
        }
    }

}
