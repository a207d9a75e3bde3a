/*
 * Backs the status detail page for one status on the Weibo API. Init takes the status on top of
 * App.ViewModel.StackRawStatus, starts its picture download, wires the two list boxes' scroll
 * hooks, and builds the API objects the page uses, most of them bound to a completion handler
 * here. Comment and repost lists load lazily through InvokeAPI and the shared APITaskQueue; the
 * handlers check both the transport status and the API error state, then push UI changes through
 * the dispatcher. Init must run before InvokeAPI, FavoriteOP, RefreshCommentRepostCount or
 * disposed, because they use the objects it creates.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dratania.Models;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using CaldeVia;
using dratania.APIs;
using System.ComponentModel;
using Microsoft.Phone.Tasks;
using dratania.Models.NetWorker;

namespace dratania.ViewModels
{
    public class StatusDetailViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Full-size picture being fetched. setImage assigns it, and its ImageOpened event later
        /// swaps it in for the placeholder. When both the status and its retweet have pictures, the
        /// retweet's URL is assigned last, so only that one is downloaded.
        /// </summary>
        private BitmapImage _downloadImage;

        /// <summary>
        /// Each PostStringAPI is bound to one endpoint and one handler. Its PostData is filled just
        /// before it starts.
        /// </summary>
        private PostStringAPI _favoriteThisStatus;
        private PostStringAPI _cancelFavorite;

        private Comment_OneStatusAPI _getComments;

        private Repost_OneStatusAPI _getRepost;

        private PostStringAPI _repostStatus;

        private PostStringAPI _commentStatus;

        private PostStringAPI _replyStatus;

        private PostStringAPI _deleteComment;

        private CommentRepostCountAPI _getCommentRepostCount;

        private LocationStaticImageAPI _getLocationImage;

        private PostStringAPI _deleteStatus;

        /// <summary>
        /// Supplied by DeleteThisStatus and run by OnDeleteStatusCompleted once the delete
        /// succeeds.
        /// </summary>
        private Action _deleteStatusCompleted;

        /// <summary>
        /// Toast the handlers use for success and error text. Init assigns it from the page.
        /// </summary>
        public ToastPrompt MSGPrompt { get; set; }

        public CommentList Comments { get; private set; }

        public StatusesList Reposts { get; private set; }
        public CommentNRepostTranslate CommentNRepostTran { get; private set; }


        /// <summary>
        /// FavoriteOP and InvokeAPI hand work to this queue as pairs of an API object and its start
        /// method.
        /// </summary>
        private APITaskQueue _netTaskQueue;
        /// <summary>
        /// 为了使ViewModel与界面显示剥离，此处请求progressbar
        /// </summary>
        public PerformanceProgressBar ProgressBar { get; private set; }

        /// <summary>
        /// Page callback that switches the favorite button: true for favorited, false for not.
        /// </summary>
        public Action<bool> FavoriteOptionUI { get; private set; }

        private SensoryListBox _lb_Comment;
        /// <summary>
        /// Init assigns this list box and then hooks its ToTop and ToBottom paging delegates.
        /// </summary>
        public SensoryListBox LB_Comment
        {
            get
            {
                return _lb_Comment;
            }
            set
            {
                _lb_Comment = value;
            }
        }
        private SensoryListBox _lb_repost;
        public SensoryListBox LB_Repost
        {
            get
            {
                return _lb_repost;
            }
            set
            {
                _lb_repost = value;
            }
        }

        /// <summary>
        /// Gives the bindings empty lists before Init runs; Init replaces them.
        /// </summary>
        public StatusDetailViewModel()
        {
            Comments = new CommentList();
            Reposts = new StatusesList();
            _netTaskQueue = new APITaskQueue();
        }

        /// <summary>
        /// StatusDetail must be set before the API objects are built, since the comment, repost and
        /// count APIs take its id.
        /// </summary>
        public void Init(SensoryListBox commentlist, SensoryListBox repostlist, ToastPrompt prompt, PerformanceProgressBar progress, Action<bool> favoriteOptionUI)
        {
            this.LB_Comment = commentlist;
            this.LB_Repost = repostlist;
            this.MSGPrompt = prompt;
            this.ProgressBar = progress;
            this.FavoriteOptionUI = favoriteOptionUI;
            // Clears both picture slots so that images from an earlier Init do not stay visible
            // while the new ones load.
            this.ViewImageStatus = this.ViewImageRetweetStatus = null;
            // Shown until OnViewImageDownLoad collapses it after a picture opens.
            this.ProgressVisibility = Visibility.Visible;
           
            // With pictures on, the stack entry is used directly. If App.ImageCache holds an
            // image, that image becomes the placeholder. Otherwise the theme's default placeholder
            // is used, but only when the status has an image.
            if (App.MyTheme.ShowPic)
            {
                StatusDetail = App.ViewModel.StackRawStatus.Peek();
                if (App.ImageCache == null && StatusDetail.HasImage())
                {
                    //暂时使用网络下载大图jpg，而不是用gif
                    setImage(App.MyTheme.PicComDefault);
                }
                if (App.ImageCache != null)//从商城回来
                {
                    setImage(App.ImageCache.Image);
                    
                }
                
            }
            else//该状态不显示任何图片
            {
                // With pictures off, a new RawStatus is built from the stack entry and its
                // CachePath, and OpenPic is called on that object before the default placeholder
                // is set.
                RawStatus stat = App.ViewModel.StackRawStatus.Peek();

                //暂时使用网络下载大图jpg，而不是用gif
                StatusDetail = new RawStatus(stat, stat.CachePath);
                StatusDetail.OpenPic();
                setImage(App.MyTheme.PicComDefault);
            }

            // Fresh lists are needed here because disposed sets both lists to null. The change
            // notifications rebind the pivot lists.
            Comments = new CommentList();
            Reposts = new StatusesList();
            NotifyPropertyChanged("Comments"); NotifyPropertyChanged("Reposts");
            _favoriteThisStatus = new PostStringAPI(ProgressBar, OnFavoriteCompleted, "https://api.weibo.com/2/favorites/create.json");
            _cancelFavorite = new PostStringAPI(ProgressBar, OnCancelFavoriteCompleted, "https://api.weibo.com/2/favorites/destroy.json");
            _getRepost = new Repost_OneStatusAPI(ProgressBar, OnRepostCompleted, "https://api.weibo.com/2/statuses/repost_timeline.json", this.StatusDetail.id);
            _getComments = new Comment_OneStatusAPI(ProgressBar, OnCommentsCompleted, "https://api.weibo.com/2/comments/show.json", this.StatusDetail.id);
            _repostStatus = new PostStringAPI(ProgressBar, OnRepostStatusCompleted, "https://api.weibo.com/2/statuses/repost.json");
            _commentStatus = new PostStringAPI(ProgressBar, OnCommentStatusCompleted, "https://api.weibo.com/2/comments/create.json");
            _replyStatus = new PostStringAPI(ProgressBar, OnReplyCompleted, "https://api.weibo.com/2/comments/reply.json");
            // The count request starts at once and has no progress bar. Its result arrives in
            // OnGetCommentRepostCountCompleted.
            _getCommentRepostCount = new CommentRepostCountAPI(this.StatusDetail.id, OnGetCommentRepostCountCompleted, "https://api.weibo.com/2/statuses/count.json");
            _getCommentRepostCount.Working_default();
            // Shares the comment, repost and reply API objects, so sends made through it end in
            // this class's handlers.
            CommentNRepostTran = new CommentNRepostTranslate(_commentStatus,_repostStatus,_replyStatus);

            // Scrolling to the bottom pages in older items and pulling to the top fetches the
            // newest, for both lists.
            this.LB_Comment.ToBottom = _getComments.Get_Earlier;
            this.LB_Comment.ToTop = _getComments.Get_Last;
            this.LB_Repost.ToBottom = _getRepost.Get_Earlier;
            this.LB_Repost.ToTop = _getRepost.Get_Last;
            // Only geotagged statuses get a map. LocationImage takes the URL the API object
            // builds, and no request is made here.
            if (StatusDetail.geo != null)
            {
                _getLocationImage = new LocationStaticImageAPI(null, null, StatusDetail.geo.longitude, StatusDetail.geo.latitude);
                LocationImage = _getLocationImage.Url;
            }
        }
        /// <summary>
        /// Loads a pivot's list only while that list is empty, so returning to a pivot does not
        /// refetch. Names other than "comment" and "repost" do nothing. Example: "comment" with
        /// zero comments loaded queues _getComments.Working_default.
        /// </summary>
        public void InvokeAPI(String pivotItemName)
        {
            if (pivotItemName == "comment" && Comments.Comments.Count == 0)
            {
                _netTaskQueue.Add(_getComments, _getComments.Working_default);
            }
            if (pivotItemName == "repost" && Reposts.Statuses.Count == 0)
            {
                _netTaskQueue.Add(_getRepost, _getRepost.Working_default);
            }
        }
        /// <summary>
        /// 删除评论
        /// </summary>
        /// <param name="cid"></param>
        public void DeleteComment(String cid)
        {
            // A new API object is made on each call. The body is form-encoded with the decoded
            // access token and the comment id.
            _deleteComment = new PostStringAPI(ProgressBar, OnDeleteCommentCompleted, "https://api.weibo.com/2/comments/destroy.json");
            _deleteComment.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&cid=" + cid;
            _deleteComment.Working_default();
        }

        /// <summary>
        /// Stores the caller's callback first, because OnDeleteStatusCompleted runs it once the
        /// server confirms the delete.
        /// </summary>
        public void DeleteThisStatus(Action completedTodo)
        {
            _deleteStatusCompleted = completedTodo;
            _deleteStatus = new PostStringAPI(ProgressBar, OnDeleteStatusCompleted, "https://api.weibo.com/2/statuses/destroy.json");
            _deleteStatus.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + this.StatusDetail.id;
            _deleteStatus.Working_default();
        }

        /// <summary>
        /// Three cases. If the request was not for the newest items, results are appended. If it
        /// was and the list is empty, it is the first fill. Otherwise new items are prepended and
        /// the counts refetched, because the totals changed. Example: 20 comments shown and a pull
        /// to the top returns 3 newer ones, so the 3 go to the head. RestState runs whether or not
        /// the request succeeded.
        /// </summary>
        private void OnCommentsCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && _getComments.Error.StateCode == APIError.StateAPI.Completed)
            {
                // Comments is null after disposed, so responses that arrive late are dropped.
                if (Comments != null)
                {
                    if (!_getComments.isLast)//普通情况，或更早情况
                    {
                        Comments.AddToTail(response.RawAsJarray);
                    }
                    else if (Comments.Comments.Count == 0)//第一次刷新
                    {
                        Comments.Add(response.RawAsJarray);
                    }
                    else
                    {
                        Comments.InsertToHead(response.RawAsJarray);
                        _getCommentRepostCount.Working_default();
                    }
                }
            }
            _getComments.RestState();
        }
        /// <summary>
        /// Same three-way merge as OnCommentsCompleted, applied to the repost list.
        /// </summary>
        private void OnRepostCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed &&
                _getRepost.Error.StateCode == APIError.StateAPI.Completed)
            {
                if (Reposts != null)
                {
                    if (!_getRepost.isLast)//普通情况
                    {
                        Reposts.AddToTail(response.RawAsJarray);
                    }
                    else if (Reposts.Statuses.Count == 0)//第一次刷新
                    {
                        Reposts.Add(response.RawAsJarray);
                    }
                    else
                    {
                        Reposts.InsertToHead(response.RawAsJarray);
                        _getCommentRepostCount.Working_default();
                    }
                }
            }
            _getRepost.RestState();
        }
        /// <summary>
        /// On success the toast is shown and Get_Last is called. That request returns to
        /// OnCommentsCompleted, which prepends the new comment and refreshes the counts. On failure
        /// the API's error text is shown.
        /// </summary>
        private void OnCommentStatusCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _commentStatus.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MSGPrompt.MessageContent = LanguageResource.send_success_title;
                    MSGPrompt.isShowed = true;
                    //refresh comments
                    _getComments.Get_Last();
                });
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MSGPrompt.MessageContent = _commentStatus.Error.error;
                    MSGPrompt.isShowed = true;
                });
            }
            _commentStatus.RestState();
        }
        /// <summary>
        /// Only a successful delete changes anything; a failed one shows no message.
        /// </summary>
        private void OnDeleteCommentCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _deleteComment.Error.StateCode == APIError.StateAPI.Completed)
            {
                if (Comments != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {

                        MSGPrompt.MessageContent = LanguageResource.delete_success_title;
                        MSGPrompt.isShowed = true;
                        //update comments and statusdetail'comment_count
                        this.StatusDetail.comments_count = (Int32.Parse(this.StatusDetail.comments_count) - 1).ToString();
                        // The response body describes the deleted comment, and its Id is used to
                        // remove that comment from the list.
                        Comment deletedComment = new Comment(response.RawAsJobject);
                        Comments.Remove(deletedComment.Id);
                    });
                }
            }
            _deleteComment.RestState();
        }
        /// <summary>
        /// On success the new repost is placed at the head of the list locally rather than
        /// refetched. The reposts_count string goes up by one, for example "7" becomes "8".
        /// </summary>
        private void OnRepostStatusCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _repostStatus.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MSGPrompt.MessageContent = LanguageResource.send_success_title;
                    MSGPrompt.isShowed = true;
                    //update repost list
                    this.StatusDetail.reposts_count = (Int32.Parse(this.StatusDetail.reposts_count) + 1).ToString();
                    RawStatus repost = new RawStatus(response.RawAsJobject, Reposts.CachePath);
                    Reposts.InsertToHead(repost);
                    // Puts the repost API's LastID in step with the item now at the head of the
                    // list.
                    _getRepost.LastID = repost.id;
                });
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MSGPrompt.MessageContent = _repostStatus.Error.error;
                    MSGPrompt.isShowed = true;
                });
            }
            _repostStatus.RestState();
        }
        /// <summary>
        /// A reply only produces a toast on success. The comment list is not refreshed, and
        /// failures show nothing.
        /// </summary>
        private void OnReplyCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _replyStatus.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MSGPrompt.MessageContent = LanguageResource.send_success_title;
                    MSGPrompt.isShowed = true;
                });
            }
            _replyStatus.RestState();
        }
        /// <summary>
        /// A success, or a failure with error_code "20704", shows the favorited toast and switches
        /// the button on. Other failures show nothing.
        /// </summary>
        private void OnFavoriteCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _favoriteThisStatus.Error.StateCode == dratania.APIs.APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MSGPrompt.MessageContent = LanguageResource.favorite_success_title;
                    MSGPrompt.isShowed = true;
                    //change favoritebtn
                    FavoriteOptionUI(true);
                });
            }
            else if (_favoriteThisStatus.Error.error_code == "20704")//已收藏过
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MSGPrompt.MessageContent = LanguageResource.favorite_success_title;
                    MSGPrompt.isShowed = true;
                    //change favoritebtn
                    FavoriteOptionUI(true);
                });
            }
            _favoriteThisStatus.RestState();
        }
        /// <summary>
        /// Only success changes the button back. A failed cancel leaves the UI as it was.
        /// </summary>
        private void OnCancelFavoriteCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _cancelFavorite.Error.StateCode == dratania.APIs.APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MSGPrompt.MessageContent = LanguageResource.cancel_favorite_title;
                    MSGPrompt.isShowed = true;
                    //change favoritebtn
                    FavoriteOptionUI(false);
                });
            }
            _cancelFavorite.RestState();
        }
        /// <summary>
        /// Reads the first element of the response array. The counts are stored as strings on
        /// StatusDetail, and the change is made on the dispatcher.
        /// </summary>
        private void OnGetCommentRepostCountCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _getCommentRepostCount.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.StatusDetail.reposts_count = response.RawAsJarray[0]["reposts"].ToString();
                    this.StatusDetail.comments_count = response.RawAsJarray[0]["comments"].ToString();
                });
            }
            _getCommentRepostCount.RestState();
        }
        /// <summary>
        /// Replaces LocationImage with the image_url from the first element of the response array.
        /// </summary>
        private void OnGetLocationImageCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _getLocationImage.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    LocationImage = response.RawAsJarray[0]["image_url"].ToString();
                });
            }
            _getLocationImage.RestState();
        }
        private void ShowMessage(HttpWorkerResponse response, String messageContent)
        {
            switch (response.ResponseStatus)
            {
                case ResponseStatus.None:
                    break;
                case ResponseStatus.Working:
                    break;
                case ResponseStatus.Completed:
                    break;
                case ResponseStatus.Error:
                    break;
                case ResponseStatus.TimeOut:
                    break;
                case ResponseStatus.Aborted:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Clears the lists so handlers still pending skip their list updates. It marks both list
        /// APIs as first-time again and cancels in-flight work. The location API exists only for
        /// geotagged statuses, hence the null check.
        /// </summary>
        public void disposed()
        {
            Comments = null;
            Reposts = null;
            _getComments.isFirstTime = true;
            _getRepost.isFirstTime = true;
            _getComments.CancelWork();
            _getRepost.CancelWork();
            _getCommentRepostCount.CancelWork();
            if (_getLocationImage != null)
            {
                _getLocationImage.CancelWork();
            }
            GC.Collect();
        }

        #region 属性
        /// <summary>
        /// Only stored by the StatusID setter; nothing else here reads it.
        /// </summary>
        private String _statusID;

        private RawStatus _statusDetail;

        private BitmapImage _viewImageStatus;
        private BitmapImage _viewImageRetweetStatus;
        private double _progressValue;
        private Visibility _progressVisibility;
        private String _locationImage;

        #endregion

        #region 业务函数
        /// <summary>
        /// true queues the create request and false queues the destroy request. Both carry the
        /// decoded token and the status id, and the result goes to OnFavoriteCompleted or
        /// OnCancelFavoriteCompleted.
        /// </summary>
        public void FavoriteOP(Boolean toFavorite)
        {
            if (toFavorite)
            {
                String pdata = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&&id=" + StatusDetail.id;
                _favoriteThisStatus.PostData = pdata;
                _netTaskQueue.Add(_favoriteThisStatus, _favoriteThisStatus.Working_default);
            }
            else
            {
                _cancelFavorite.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + StatusDetail.id;
                _netTaskQueue.Add(_cancelFavorite, _cancelFavorite.Working_default);
            }
        }
        /// <summary>
        /// 重计评论、转发数目，如当前页评论太旧而未显示新评论
        /// </summary>
        public void RefreshCommentRepostCount()
        {
            // Reuses the API object built in Init. The result overwrites both counts on
            // StatusDetail.
            this._getCommentRepostCount.Working_default();
        }

        /// <summary>
        /// Shows the placeholder in each slot whose picture is visible, then starts loading the
        /// bmiddle_pic URL. Handlers are attached before CreateOptions is set to None, which
        /// removes delayed creation so the download starts right away.
        /// </summary>
        private void setImage(BitmapImage defaultImage)
        {
            if (this.StatusDetail.HasPicUI == Visibility.Visible)
            {
                ViewImageStatus = defaultImage;
                this._downloadImage = new BitmapImage(new Uri(this.StatusDetail.bmiddle_pic, UriKind.Absolute));
            }
            // The retweet's picture is used only when the retweet block and its picture are both
            // visible, and it replaces any download chosen above.
            if (this.StatusDetail.HasRetweetStatusUI == Visibility.Visible && this.StatusDetail.retweeted_status.HasPicUI == Visibility.Visible)
            {
                ViewImageRetweetStatus = defaultImage;
                this._downloadImage = new BitmapImage(new Uri(this.StatusDetail.retweeted_status.bmiddle_pic, UriKind.Absolute));
            }
            //改变进度条
            if (_downloadImage != null)
            {
                _downloadImage.ImageOpened += new EventHandler<RoutedEventArgs>(OnViewImageDownLoad);
                _downloadImage.DownloadProgress += new EventHandler<DownloadProgressEventArgs>(DownloadImage_DownloadProgress);
                _downloadImage.CreateOptions = BitmapCreateOptions.None;
            }
        }



        /// <summary>
        /// The loaded bitmap goes into the status's own slot when that picture is visible,
        /// otherwise into the retweet slot. Then the progress indicator is hidden.
        /// </summary>
        private void OnViewImageDownLoad(object sender, RoutedEventArgs e)
        {
            if (StatusDetail.HasPicUI == Visibility.Visible)
            {
                ViewImageStatus = (BitmapImage)sender;
            }
            else
            {
                ViewImageRetweetStatus = (BitmapImage)sender;
            }
            ProgressVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// On success the page's callback is called directly, not through the dispatcher, and the
        /// method returns at once. On failure the error text is shown and the API state is reset.
        /// </summary>
        private void OnDeleteStatusCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _deleteStatus.Error.StateCode == APIError.StateAPI.Completed)
            {
                _deleteStatusCompleted();
                return;
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.MSGPrompt.MessageContent = _deleteStatus.Error.error;
                    this.MSGPrompt.isShowed = true;
                });
            }
            _deleteStatus.RestState();
        }

        /// <summary>
        /// DownloadProgressEventArgs.Progress is a percentage from 0 to 100 and feeds the bound
        /// ProgressValue.
        /// </summary>
        private void DownloadImage_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            ProgressValue = e.Progress;
        }
 
        #endregion

        #region 属性
        /// <summary>
        /// Writes _statusDetail directly, so no StatusDetail change is raised. When comments_count
        /// is above zero, it replaces _getComments with a new API object that has no progress bar
        /// and starts it. Convert.ToInt32 turns a null count into 0, which skips the load.
        /// </summary>
        public String StatusID
        {
            get { return _statusID; }
            set
            {
                _statusID = value;
                _statusDetail = App.ViewModel.StackRawStatus.Peek();
                if (Convert.ToInt32(StatusDetail.comments_count) > 0)//如果评论数为0，则并不首次进入就加载，否则不能手动刷新
                {
                    _getComments = new Comment_OneStatusAPI(null, OnCommentsCompleted, "https://api.weibo.com/2/comments/show.json", this.StatusDetail.id);
                    _getComments.Working_default();
                }
            }
        }

        /// <summary>
        /// Raises a change so the page rebinds text and counts for the new status.
        /// </summary>
        public RawStatus StatusDetail
        {
            get { return _statusDetail; }
            set {
                _statusDetail = value;
                NotifyPropertyChanged("StatusDetail");
            }
        }

        public BitmapImage ViewImageStatus
        {
            get { return _viewImageStatus; }
            set
            {
                _viewImageStatus = value;
                NotifyPropertyChanged("ViewImageStatus");
            }
        }
        public BitmapImage ViewImageRetweetStatus
        {
            get { return _viewImageRetweetStatus; }
            set
            {
                _viewImageRetweetStatus = value;
                NotifyPropertyChanged("ViewImageRetweetStatus");
            }
        }
        public double ProgressValue
        {
            get { return _progressValue; }
            set { _progressValue = value; NotifyPropertyChanged("ProgressValue"); } 
        }
        public Visibility ProgressVisibility
        {
            get { return _progressVisibility; }
            set { _progressVisibility = value; NotifyPropertyChanged("ProgressVisibility"); }
        }
        public String LocationImage
        {
            get
            {
                return _locationImage;
            }
            set
            {
                _locationImage = value;
                NotifyPropertyChanged("LocationImage");
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local variable first, so an unsubscribe between the null check and
        /// the call cannot leave a null delegate.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }      
    }
}
