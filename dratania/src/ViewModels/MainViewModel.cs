/*
 * Drives the home screen: each server request object is built once, in the constructor, with its
 * completion callback, and the public Invoke/Get/Change methods start those requests as tabs and
 * list gestures ask for them. A first load shows the statuses cached in settings and then asks for
 * newer ones. Each callback checks that the request succeeded, marshals list changes onto the UI
 * thread through the Dispatcher, saves fresh data back to settings under a key that ends in the
 * current Uid, and always calls RestState. Three timeline requests feed the single FriendsTimeline
 * list, and _currentTimeline records which one is live. ReSet empties everything so that the next
 * account starts clean.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using CaldeVia;
using dratania.APIs;
using dratania.Models;
using dratania.Models.ElnonixData;
using dratania.Models.NetWorker;
using dratania.ViewModels;

namespace dratania
{
    /// <summary>
    /// The home screen's view model (App.ViewModel): the home timeline (filtered by feature, or a
    /// group's), @me, comments to me, the private-message users, the groups, the unread counts and
    /// the banner ads; the status and user stacks the other pages share; and the sends that
    /// NewStatusPage hands over.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        #region API
        private StatusAPI _friendsTimeline;     // Key 是 feature: 0全部 1原创 2图片 3视频 4音乐
        private StatusAPI _bilateralTimeline;
        private StatusGroupAPI _groupTimeline;  // Key 是分组的 list_id
        private StatusAPI _currentTimeline;     // 当前显示在首页的那一个
        private string _timeLineSetting;        // 当前首页的缓存键(含uid)
        private StatusAPI _mentionMe;
        private CommentMeAPI _commentMe;
        private DirectUserList _directUsers;
        private GroupListAPI _groupList;
        private UnreadCountAPI _unreadCount;
        private AdElnonixService _ads;
        private UserSingleDetailAPI _myInfo;
        private PostStringAPI _favorite;
        private PostStringAPI _cancelFavorite;
        /// <summary>
        /// Only one status is remembered, so the favorite callbacks set the favorited flag on
        /// whichever status ContextMenu stored last.
        /// </summary>
        private RawStatus _favoriteStatus;
        private API _sendStatus;
        private API _feedback;
        /// <summary>
        /// These flags record whether the cached mentions or comments have been read from settings
        /// yet; ReSet clears them so that the next account reads its own cache.
        /// </summary>
        private bool _mentionLoaded;
        private bool _commentLoaded;
        private string _pivotItem;              // 当前选中的 PivotItem，消息页显示时才清未读
        #endregion

        public MainViewModel()
        {
            StackRawStatus = new Stack<RawStatus>();
            StackRawUser = new Stack<RawUser>();
            FriendsTimeline = new StatusesList(FileHelper.IMAGE_OF_STATUS_CACHE_PATH);
            MentionMe = new StatusesList(FileHelper.IMAGE_OF_STATUS_CACHE_PATH);
            CommentMe = new CommentList(FileHelper.IMAGE_OF_STATUS_CACHE_PATH);
            DirectUsers = new ObservableCollection<DirectMessageUser>();
            GroupList = new ObservableCollection<GroupItem>();
            Ads = new AdlList();
            _titel01 = LanguageResource.title01_homepage;

            // Each lambda reads the field only when the response arrives, after the constructor
            // has assigned it, and passes the request to OnTimeLineCompleted so that a result from
            // a timeline that is no longer current can be told apart.
            _friendsTimeline = new StatusAPI(null, r => OnTimeLineCompleted(_friendsTimeline, r), APIURL.ROOTURL_FRIENDS_TIMELINE);
            _bilateralTimeline = new StatusAPI(null, r => OnTimeLineCompleted(_bilateralTimeline, r), APIURL.ROOTURL_BILATERAL_TIMELINE);
            _groupTimeline = new StatusGroupAPI(null, r => OnTimeLineCompleted(_groupTimeline, r), APIURL.ROOTURL_GROUP_STATUS);
            _currentTimeline = _friendsTimeline;
            _mentionMe = new StatusAPI(null, OnMentionMeCompleted, APIURL.ROOTURL_MENTION_ME);
            _commentMe = new CommentMeAPI(null, OnCommentMeCompleted, APIURL.ROOTURL_COMMENT_2_ME);
            _directUsers = new DirectUserList(null, OnDirectUsersCompleted, APIURL.ROOTURL_DIRECTMESSAGE_USERLIST);
            _groupList = new GroupListAPI(null, OnGroupListCompleted, APIURL.ROOTURL_GROUP_LIST);
            _unreadCount = new UnreadCountAPI(null, OnUnreadCountCompleted, APIURL.ROOTURL_UNREAD_COUNT);
            _ads = new AdElnonixService(null, OnAdsCompleted, APIURL.ROOTURL_AD_INFO);
            _ads.PostData = "weicoversion=9&subversion=100";
            _favorite = new PostStringAPI(null, OnFavoriteCompleted, APIURL.ROOTURL_FAVORITE_ONESTATUS);
            _cancelFavorite = new PostStringAPI(null, OnCancelFavoriteCompleted, APIURL.ROOTURL_DELETE_FAVORITE_ONESTATUS);
            // 首页、频道的转发/评论/回复都走这里，结果在首页的提示框里显示
            CommentNRepostTran = new CommentNRepostTranslate(
                new PostStringAPI(null, null, APIURL.ROOTURL_COMMENT_ONE_STATUS),
                new PostStringAPI(null, null, APIURL.ROOTURL_REPOST_ONE_STATUS),
                new PostStringAPI(null, null, APIURL.ROOTURL_REPLY_ONE_STATUS));
            // The three send requests were built with no callback; each lambda reads
            // CommentNRepostTran.Comment, Repost or Reply when it runs, so the request stored
            // there at that moment is the one reported and reset.
            CommentNRepostTran.ReSetVMCallBack(
                r => OnSendCompleted(CommentNRepostTran.Comment, r, "评论成功!"),
                r => OnSendCompleted(CommentNRepostTran.Repost, r, "转发成功!"),
                r => OnSendCompleted(CommentNRepostTran.Reply, r, "回复成功!"));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #region 属性
        /// <summary>
        /// This becomes true as soon as LoadData starts, before any response arrives, so selecting
        /// the timeline tab again does not reload it.
        /// </summary>
        public bool IsDataLoaded { get; private set; }

        private string _titel01;
        /// <summary>
        /// 首页标题：主页或当前分组名
        /// </summary>
        public string Titel01
        {
            get { return _titel01; }
            set { _titel01 = value; NotifyPropertyChanged("Titel01"); }
        }
        private string _currentThemePic;
        public string CurrentThemePic
        {
            get { return _currentThemePic; }
            set { _currentThemePic = value; NotifyPropertyChanged("CurrentThemePic"); }
        }

        public Stack<RawStatus> StackRawStatus { get; private set; }
        public Stack<RawUser> StackRawUser { get; private set; }
        public CommentNRepostTranslate CommentNRepostTran { get; set; }

        public StatusesList FriendsTimeline { get; private set; }
        public StatusesList MentionMe { get; private set; }
        public CommentList CommentMe { get; private set; }
        public ObservableCollection<DirectMessageUser> DirectUsers { get; private set; }
        public ObservableCollection<GroupItem> GroupList { get; private set; }
        public AdlList Ads { get; private set; }
        private UserDetails _myInfoDetails;
        /// <summary>
        /// "我" 页显示的当前用户
        /// </summary>
        public UserDetails MyInfo
        {
            get { return _myInfoDetails; }
            set { _myInfoDetails = value; NotifyPropertyChanged("MyInfo"); }
        }

        private NotifyCount _notifyCount;
        public NotifyCount NotifyCount
        {
            get { return _notifyCount; }
            set { _notifyCount = value; NotifyPropertyChanged("NotifyCount"); }
        }

        private Visibility _messageNotice = Visibility.Collapsed;
        private Visibility _followerNotice = Visibility.Collapsed;
        /// <summary>
        /// 首页的新消息、新粉丝提示：点过就隐藏（双向绑定，隐藏不会断开绑定），新的未读数到了再显示
        /// </summary>
        public Visibility MessageNotice
        {
            get { return _messageNotice; }
            set { _messageNotice = value; NotifyPropertyChanged("MessageNotice"); }
        }
        public Visibility FollowerNotice
        {
            get { return _followerNotice; }
            set { _followerNotice = value; NotifyPropertyChanged("FollowerNotice"); }
        }

        /// <summary>
        /// The page assigns these controls and may leave them null; ShowUnread and ShowTimeLineMSG
        /// skip a null control.
        /// </summary>
        public PerformanceProgressBar ProgressBar { get; set; }
        public ToastPrompt TimeLineMSG { get; set; }
        public InfoBoard MentionUnreadCount { get; set; }
        public InfoBoard CmtUnreadCount { get; set; }
        public InfoBoard DmUnreadCount { get; set; }

        // 列表拖到顶部取新的，拖到底部取旧的
        private SensoryListBox _lbFriendTimeLine;
        public SensoryListBox LB_FriendTimeLine
        {
            get { return _lbFriendTimeLine; }
            set
            {
                _lbFriendTimeLine = value;
                // These lambdas read _currentTimeline on every pull, so pulling the list pages
                // whichever timeline is current at that moment; the other lists bind fixed method
                // groups because their request objects are never replaced. A null value throws
                // here, because the setter dereferences it.
                value.ToTop = () => _currentTimeline.Get_Last();
                value.ToBottom = () => _currentTimeline.Get_Earlier();
            }
        }
        private SensoryListBox _lbMentionMeList;
        public SensoryListBox LB_MentionMeList
        {
            get { return _lbMentionMeList; }
            set
            {
                _lbMentionMeList = value;
                value.ToTop = _mentionMe.Get_Last;
                value.ToBottom = _mentionMe.Get_Earlier;
            }
        }
        private SensoryListBox _lbCommentList;
        public SensoryListBox LB_CommentList
        {
            get { return _lbCommentList; }
            set
            {
                _lbCommentList = value;
                value.ToTop = _commentMe.Get_Last;
                value.ToBottom = _commentMe.Get_Earlier;
            }
        }
        private SensoryListBox _lbDirectList;
        public SensoryListBox LB_DirectList
        {
            get { return _lbDirectList; }
            set
            {
                _lbDirectList = value;
                // Only a pull to the top is wired here, so the private-message user list reloads
                // but never pages further back.
                value.ToTop = _directUsers.Working_default;
            }
        }

        /// <summary>
        /// NewStatusPage 交过来的发送请求，交过来就发送
        /// </summary>
        public API SendStatus
        {
            get { return _sendStatus; }
            // Assigning the request sends it at once. OnSendStatus reads _sendStatus, so the
            // request assigned here must be the one whose response it is handed.
            set { _sendStatus = value; _sendStatus.Working_default(); }
        }
        public API Feedback
        {
            get { return _feedback; }
            set { _feedback = value; _feedback.Working_default(); }
        }

        // All three start collapsed, so the first visit to the messages tab shows the mentions.
        private Visibility _showMentions = Visibility.Collapsed;
        private Visibility _showComments = Visibility.Collapsed;
        private Visibility _showDirctMSG = Visibility.Collapsed;
        public Visibility ShowMentions
        {
            get { return _showMentions; }
            set { _showMentions = value; NotifyPropertyChanged("ShowMentions"); }
        }
        public Visibility ShowComments
        {
            get { return _showComments; }
            set { _showComments = value; NotifyPropertyChanged("ShowComments"); }
        }
        public Visibility ShowDirctMSG
        {
            get { return _showDirctMSG; }
            set { _showDirctMSG = value; NotifyPropertyChanged("ShowDirctMSG"); }
        }
        #endregion

        private string Uid { get { return App.Accounts.CurrentUser.Uid; } }

        /// <summary>
        /// _unreadCount and _ads never get the bar from this method, and _myInfo gets ProgressBar
        /// only at the moment it is created in InvokeAPI.
        /// </summary>
        public void SetProgressBar(PerformanceProgressBar progressBar)
        {
            ProgressBar = progressBar;
            foreach (API api in new API[] { _friendsTimeline, _bilateralTimeline, _groupTimeline, _mentionMe, _commentMe, _directUsers, _groupList, _favorite, _cancelFavorite })
            {
                api.ProgressBar = progressBar;
            }
        }

        #region 加载
        /// <summary>
        /// 先显示缓存的首页，再取比缓存新的；同时取未读数和广告
        /// </summary>
        public void LoadData()
        {
            IsDataLoaded = true;
            // For a theme named Dark this gives "\Theme\Dark/theme_pic.png".
            CurrentThemePic = "\\Theme\\" + App.MyTheme.Name + "/theme_pic.png";
            _timeLineSetting = FileHelper.MY_TIMELINE_CONTENT_ALL_SETTING + Uid;
            // The cache is queued for display before the request starts, so that AddNewer, running
            // later on the UI thread, sees those items and puts the newer ones in front of them.
            _currentTimeline.LoadStatusesFromSetting(FriendsTimeline, _timeLineSetting);
            _currentTimeline.Working_default();
            _unreadCount.Working_default();
            _ads.Working_default();
        }

        /// <summary>
        /// 换账号后清空一切，下次进入首页时重新加载
        /// </summary>
        public void ReSet()
        {
            // Each timeline request and the comments request is cancelled before its state is
            // reset, so that a late response cannot add old-account data to the lists that are
            // cleared below.
            foreach (StatusAPI api in new StatusAPI[] { _friendsTimeline, _bilateralTimeline, _groupTimeline, _mentionMe })
            {
                api.CancelWork();
                api.RestState();
                api.ResetAll();
            }
            _commentMe.CancelWork();
            _commentMe.RestState();
            _commentMe.ResetAll();
            _commentMe.ClearRawArray();
            _currentTimeline = _friendsTimeline;
            FriendsTimeline.Clear();
            MentionMe.Clear();
            CommentMe.Clear();
            DirectUsers.Clear();
            GroupList.Clear();
            Ads.Ads.Clear();
            StackRawStatus.Clear();
            StackRawUser.Clear();
            NotifyCount = null;
            MessageNotice = FollowerNotice = Visibility.Collapsed;
            // With all three collapsed, the next visit to the messages tab opens on mentions
            // again.
            ShowMentions = ShowComments = ShowDirctMSG = Visibility.Collapsed;
            MyInfo = null;
            // Dropping the request forces InvokeAPI("getMyInfo") to build a new one for the next
            // account's Uid.
            _myInfo = null;
            Titel01 = LanguageResource.title01_homepage;
            _mentionLoaded = false;
            _commentLoaded = false;
            _pivotItem = null;
            IsDataLoaded = false;
        }

        /// <summary>
        /// key 是 MainPage 中被选中的 PivotItem 的 x:Name
        /// </summary>
        public void InvokeAPI(string key)
        {
            // The key is recorded first because ClearUnread clears counts only while "message" is
            // the selected tab.
            _pivotItem = key;
            switch (key)
            {
                case "timeline":
                    if (!IsDataLoaded)
                        LoadData();
                    break;
                case "message":
                    // The refresh goes to the sub-list that is currently shown; if none is visible
                    // yet, mentions are loaded.
                    if (ShowComments == Visibility.Visible)
                        InvokeMessageUnitAPI("comment", false);
                    else if (ShowDirctMSG == Visibility.Visible)
                        InvokeMessageUnitAPI("direct", false);
                    else
                        InvokeMessageUnitAPI("mention", false);
                    break;
                case "getMyInfo":
                    if (_myInfo == null)
                        _myInfo = UserSingleDetailAPI.CreateUserSingleDetailAPI_With_ID(ProgressBar, OnMyInfoCompleted, "https://api.weibo.com/2/users/show.json", Account.Decode(Uid));
                    if (MyInfo == null)
                        MyInfo = new UserDetails(JToken.Parse(FileHelper.LoadSetting(FileHelper.ACCOUNT_USERINF_SETTING + Uid) as string), @"\Cache\UserPic");
                    // The profile and the unread counts are fetched again on every visit to this
                    // tab.
                    _myInfo.Working_default();
                    _unreadCount.Working_default();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 第一次先显示缓存；refresh、列表为空或有未读时向服务器取新的
        /// </summary>
        public void InvokeMessageUnitAPI(string kind, bool refresh)
        {
            switch (kind)
            {
                case "mention":
                    if (!_mentionLoaded)
                    {
                        _mentionLoaded = true;
                        _mentionMe.LoadStatusesFromSetting(MentionMe, FileHelper.MY_MENTIONME_CONTENT_SETTING + Uid);
                        // The first visit always goes to the server after showing the cache, even
                        // with no unread items.
                        refresh = true;
                    }
                    // With no count received yet, the null count reads as no unread items, so only
                    // a refresh or a first visit sends the request.
                    if (refresh || HasUnread(NotifyCount == null ? null : NotifyCount.mention_status))
                    {
                        _mentionMe.Working_default();
                        // When ClearUnread posts the server reset, that post's callback fetches
                        // the counts itself, so refresh turns false to avoid a second fetch below.
                        // For example, with refresh true and ClearUnread true, refresh becomes
                        // false; with ClearUnread false, refresh stays true.
                        refresh &= !ClearUnread("mention_status", MentionUnreadCount);
                    }
                    break;
                case "comment":
                    if (!_commentLoaded)
                    {
                        _commentLoaded = true;
                        _commentMe.LoadStatusesFromSetting(CommentMe, FileHelper.MY_COMMENT_CONTENT_SETTING + Uid);
                        refresh = true;
                    }
                    if (refresh || HasUnread(NotifyCount == null ? null : NotifyCount.cmt))
                    {
                        _commentMe.Working_default();
                        refresh &= !ClearUnread("cmt", CmtUnreadCount);
                    }
                    break;
                case "direct":
                    // Private-message users have no cache, so an empty list also triggers a fetch;
                    // their unread count is never cleared here.
                    if (refresh || DirectUsers.Count == 0 || HasUnread(NotifyCount == null ? null : NotifyCount.dm))
                    {
                        _directUsers.Working_default();
                    }
                    break;
                default:
                    break;
            }
            // The counts are fetched again only for a refresh that did not already trigger the
            // fetch from set_count.
            if (refresh)
                _unreadCount.Working_default();
        }

        public void RefreshTimeLine(bool refresh)
        {
            // The empty check reads the shared list, so it applies to whichever timeline is
            // current.
            if (refresh || FriendsTimeline.Statuses.Count == 0)
            {
                _currentTimeline.Working_default();
                _unreadCount.Working_default();
            }
        }

        /// <summary>
        /// 全部/原创/图片/音乐/视频
        /// </summary>
        public void ChangeTimeline_Feature(string tag)
        {
            switch (tag)
            {
                // Features 0 to 4 each have their own cache key, so switching features shows that
                // feature's cached statuses first. An unknown tag returns before the title is
                // touched.
                case "All_Timeline": SwitchTimeLine(_friendsTimeline, "0", FileHelper.MY_TIMELINE_CONTENT_ALL_SETTING); break;
                case "Write_Timeline": SwitchTimeLine(_friendsTimeline, "1", FileHelper.MY_TIMELINE_CONTENT_ORIGINAL_SETTING); break;
                case "Pic_Timeline": SwitchTimeLine(_friendsTimeline, "2", FileHelper.MY_TIMELINE_CONTENT_PIC_SETTING); break;
                case "Video_Timeline": SwitchTimeLine(_friendsTimeline, "3", FileHelper.MY_TIMELINE_CONTENT_VIDEO_SETTING); break;
                case "Music_Timeline": SwitchTimeLine(_friendsTimeline, "4", FileHelper.MY_TIMELINE_CONTENT_MUSIC_SETTING); break;
                default: return;
            }
            Titel01 = LanguageResource.title01_homepage;
        }

        /// <summary>
        /// 分组列表：先是全部和互相关注两个本地分组，再是服务器上的分组
        /// </summary>
        public void GetGroupList()
        {
            // The saved groups are shown only while the list is empty; the server is asked every
            // time.
            if (GroupList.Count == 0)
            {
                string saved = FileHelper.LoadSetting(FileHelper.MY_GROUP_SETTING + Uid) as string;
                FillGroupList(saved == null ? new JArray() : JArray.Parse(saved));
            }
            _groupList.Working_default();
        }

        public void GetGroupStatus(string idstr, string name)
        {
            // The "all" group goes back to the friends timeline with feature 0 and the main cache.
            // The bilateral timeline also uses key 0 but caches under the group key, and any other
            // group passes its id as the key.
            if (idstr == GroupItem.All_STATUS_GROUP_ID)
                SwitchTimeLine(_friendsTimeline, "0", FileHelper.MY_TIMELINE_CONTENT_ALL_SETTING);
            else if (idstr == GroupItem.BILATERAL_STATUS_GROUP_ID)
                SwitchTimeLine(_bilateralTimeline, "0", FileHelper.MY_TIMELINE_CONTENT_GROUP_SETTING + idstr);
            else
                SwitchTimeLine(_groupTimeline, idstr, FileHelper.MY_TIMELINE_CONTENT_GROUP_SETTING + idstr);
            Titel01 = idstr == GroupItem.All_STATUS_GROUP_ID ? LanguageResource.title01_homepage : name;
        }

        /// <summary>
        /// The old timeline is cancelled and reset before the switch, so OnTimeLineCompleted
        /// discards its late results. When api is the same friends timeline with a new feature, it
        /// is cancelled and reset as well. The list is cleared, then filled from the new cache,
        /// then the request is sent.
        /// </summary>
        private void SwitchTimeLine(StatusAPI api, string key, string setting)
        {
            _currentTimeline.CancelWork();
            _currentTimeline.RestState();
            api.RestState();
            api.Reset_Feature(key);
            _currentTimeline = api;
            _timeLineSetting = setting + Uid;
            FriendsTimeline.Clear();
            api.LoadStatusesFromSetting(FriendsTimeline, _timeLineSetting);
            api.Working_default();
        }

        /// <summary>
        /// 长按菜单："收藏" 收藏或取消收藏
        /// </summary>
        public void ContextMenu(string tag, RawStatus status)
        {
            switch (tag)
            {
                case "收藏":
                    _favoriteStatus = status;
                    // The current flag decides the action: a favorited status is unfavorited, and
                    // any other status is favorited.
                    PostStringAPI api = status.favorited ? _cancelFavorite : _favorite;
                    api.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + status.id;
                    api.Working_default();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Pictures are opened or closed in all three lists together.
        /// </summary>
        public void OpenListItemPic()
        {
            FriendsTimeline.OpenPic();
            MentionMe.OpenPic();
            CommentMe.OpenPic();
        }
        public void CloseListItemPic()
        {
            FriendsTimeline.ClosePic();
            MentionMe.ClosePic();
            CommentMe.ClosePic();
        }
        #endregion

        #region 回调
        /// <summary>
        /// Both the transport and the API's own state must report completion; a network success
        /// that carries an API error counts as a failure.
        /// </summary>
        private static bool Succeeded(API api, HttpWorkerResponse response)
        {
            return response.ResponseStatus == ResponseStatus.Completed && api.Error.StateCode == APIError.StateAPI.Completed;
        }

        private void OnTimeLineCompleted(StatusAPI api, HttpWorkerResponse response)
        {
            // 切换分组后旧请求的结果不再显示
            if (api == _currentTimeline && Succeeded(api, response))
            {
                // A pull to the top puts the newer statuses in front and saves the cache under the
                // current key. That key always matches api, because stale results were rejected
                // above. A pull to the bottom appends older statuses and leaves the cache alone.
                if (api.isLast)
                {
                    AddNewer(FriendsTimeline, response.RawAsJarray);
                    api.SaveStatusesToSetting(_timeLineSetting);
                }
                else
                {
                    FriendsTimeline.AddToTail(response.RawAsJarray);
                }
            }
            // The state is reset for every response, including stale and failed ones, so the
            // request can be sent again.
            api.RestState();
        }

        /// <summary>
        /// 缓存的条目已排在UI线程上，在那里判断，新的才会排在它们前面
        /// </summary>
        private static void AddNewer(StatusesList list, JArray newer)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // An empty list is filled with Add; otherwise the new items go in front of the
                // existing ones.
                if (list.Statuses.Count == 0)
                    list.Add(newer);
                else
                    list.InsertToHead(newer);
            });
        }

        private void OnMentionMeCompleted(HttpWorkerResponse response)
        {
            if (Succeeded(_mentionMe, response))
            {
                if (_mentionMe.isLast)
                {
                    AddNewer(MentionMe, response.RawAsJarray);
                    _mentionMe.SaveStatusesToSetting(FileHelper.MY_MENTIONME_CONTENT_SETTING + Uid);
                }
                else
                {
                    MentionMe.AddToTail(response.RawAsJarray);
                }
            }
            _mentionMe.RestState();
        }

        private void OnCommentMeCompleted(HttpWorkerResponse response)
        {
            if (Succeeded(_commentMe, response))
            {
                if (_commentMe.isLast)
                {
                    // The first result fills an empty list; later pulls to the top insert their
                    // results in front.
                    if (CommentMe.Count == 0)
                        CommentMe.Add(response.RawAsJarray);
                    else
                        CommentMe.InsertToHead(response.RawAsJarray);
                    _commentMe.SaveStatusesToSetting(FileHelper.MY_COMMENT_CONTENT_SETTING + Uid);
                }
                else
                {
                    CommentMe.AddToTail(response.RawAsJarray);
                }
            }
            _commentMe.RestState();
        }

        private void OnDirectUsersCompleted(HttpWorkerResponse response)
        {
            // Only the transport status and a non-null array are checked here. The whole list is
            // replaced on the UI thread rather than merged.
            if (response.ResponseStatus == ResponseStatus.Completed && response.RawAsJarray != null)
            {
                JArray users = response.RawAsJarray;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    DirectUsers.Clear();
                    foreach (JToken item in users)
                    {
                        DirectUsers.Add(new DirectMessageUser(item));
                    }
                });
            }
            _directUsers.RestState();
        }

        private void OnMyInfoCompleted(HttpWorkerResponse response)
        {
            // Any state except Error is accepted. The profile is saved before the UI update, so
            // InvokeAPI can show it from settings on the next visit.
            if (response.ResponseStatus == ResponseStatus.Completed && _myInfo.Error.StateCode != APIError.StateAPI.Error)
            {
                JToken info = response.RawAsJtoken;
                FileHelper.SaveDataToSetting(FileHelper.ACCOUNT_USERINF_SETTING + Uid, info);
                Deployment.Current.Dispatcher.BeginInvoke(() => MyInfo = new UserDetails(info, @"\Cache\UserPic"));
            }
            _myInfo.RestState();
        }

        private void OnGroupListCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && _groupList.Error.StateCode != APIError.StateAPI.Error && response.RawAsJarray != null)
            {
                JArray lists = response.RawAsJarray;
                // The raw array is saved under the key that GetGroupList reads back when the list
                // is empty.
                FileHelper.SaveDataToSetting(FileHelper.MY_GROUP_SETTING + Uid, lists);
                Deployment.Current.Dispatcher.BeginInvoke(() => FillGroupList(lists));
            }
            _groupList.RestState();
        }

        private void FillGroupList(JArray lists)
        {
            GroupList.Clear();
            // The two local groups always sit at positions 0 and 1, ahead of the server's groups.
            GroupList.Add(GroupItem.CreateEmptyGroup(GroupItem.All_STATUS_GROUP_ID, LanguageResource.all_weibo_title));
            GroupList.Add(GroupItem.CreateEmptyGroup(GroupItem.BILATERAL_STATUS_GROUP_ID, LanguageResource.bilateral_weibo_tiltle));
            foreach (JToken item in lists)
            {
                GroupList.Add(new GroupItem(item));
            }
        }

        private void OnUnreadCountCompleted(HttpWorkerResponse response)
        {
            if (Succeeded(_unreadCount, response))
            {
                NotifyCount count = response.RawAsJobject.ToObject<NotifyCount>();
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    NotifyCount = count;
                    // Both notices become visible again whenever a newer count is above zero, even
                    // if the user dismissed them.
                    MessageNotice = HasUnread(count.message) ? Visibility.Visible : Visibility.Collapsed;
                    FollowerNotice = HasUnread(count.follower) ? Visibility.Visible : Visibility.Collapsed;
                    ShowUnread(MentionUnreadCount, count.mention_status);
                    ShowUnread(CmtUnreadCount, count.cmt);
                    ShowUnread(DmUnreadCount, count.dm);
                });
            }
            _unreadCount.RestState();
        }

        private static bool HasUnread(string count)
        {
            // The counts are strings: null means none, "3" gives true and "0" gives false.
            return count != null && count.ToInt32() > 0;
        }

        private static void ShowUnread(InfoBoard board, string count)
        {
            // An empty string clears the badge whenever there is no positive count.
            if (board != null)
                board.InfoText = HasUnread(count) ? count : string.Empty;
        }

        /// <summary>
        /// 看过的消息清零：本地的提示和服务器的计数，清零后再取未读数；返回是否清了服务器的计数
        /// </summary>
        private bool ClearUnread(string type, InfoBoard board)
        {
            // Away from the messages tab nothing is cleared, so the badge and the server count
            // stay until the user looks.
            if (_pivotItem != "message")
                return false;
            // The local badge is cleared even when the server count is not posted.
            ShowUnread(board, null);
            // Any type other than "cmt" reads the mention count.
            if (NotifyCount != null && HasUnread(type == "cmt" ? NotifyCount.cmt : NotifyCount.mention_status))
            {
                // A new request is built for each reset, and its callback fetches the counts again
                // whatever the result.
                PostStringAPI setCount = new PostStringAPI(null, r => _unreadCount.Working_default(), "https://rm.api.weibo.com/2/remind/set_count.json");
                setCount.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&type=" + type;
                setCount.Working_default();
                return true;
            }
            return false;
        }

        private void OnAdsCompleted(HttpWorkerResponse response)
        {
            if (Succeeded(_ads, response))
            {
                JArray banners = response.RawAsJarray;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // The banners are replaced, not appended.
                    Ads.Ads.Clear();
                    Ads.Add(banners);
                });
            }
            _ads.RestState();
        }

        private void OnFavoriteCompleted(HttpWorkerResponse response)
        {
            // 20704: 已收藏过
            if (Succeeded(_favorite, response) || _favorite.Error.error_code == "20704")
            {
                _favoriteStatus.favorited = true;
                ShowTimeLineMSG(LanguageResource.favorite_success_title);
            }
            else
            {
                ShowTimeLineMSG(_favorite.Error.error);
            }
            _favorite.RestState();
        }

        private void OnCancelFavoriteCompleted(HttpWorkerResponse response)
        {
            if (Succeeded(_cancelFavorite, response))
            {
                _favoriteStatus.favorited = false;
                ShowTimeLineMSG("已取消收藏");
            }
            else
            {
                ShowTimeLineMSG(_cancelFavorite.Error.error);
            }
            _cancelFavorite.RestState();
        }

        private void OnSendCompleted(PostStringAPI api, HttpWorkerResponse response, string success)
        {
            // On failure the API's error text is shown in place of the success message.
            ShowTimeLineMSG(Succeeded(api, response) ? success : api.Error.error);
            api.RestState();
        }

        private void ShowTimeLineMSG(string content)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Without an assigned toast, the message is dropped.
                if (TimeLineMSG != null)
                {
                    TimeLineMSG.MessageContent = content;
                    TimeLineMSG.isShowed = true;
                }
            });
        }

        /// <summary>
        /// 发送结果通过 App.GlobalMessage 告诉当前页面；失败时内容存入草稿箱(从草稿箱发的草稿本来就在)
        /// </summary>
        public void OnSendStatus(HttpWorkerResponse response)
        {
            string content;
            if (Succeeded(_sendStatus, response))
            {
                content = LanguageResource.send_success_title;
            }
            else
            {
                // A "senddraft" entry in the phone state marks a send from the draft box, and then
                // no second draft is written.
                if (!Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey("senddraft"))
                {
                    // Text taken from a string post is URL-decoded before it is saved; a file post
                    // saves its text and its file data as they are.
                    if (_sendStatus is PostStringAPI)
                        Draft.Save(new Draft((_sendStatus as PostStringAPI).GetWeiboRawTextContent().UrlDecode(), null));
                    else if (_sendStatus is PostFileAPI)
                        Draft.Save(new Draft((_sendStatus as PostFileAPI).GetWeiboRawTextContent(), (_sendStatus as PostFileAPI).GetWeiboFileData()));
                }
                content = _sendStatus.Error.error;
                // When the API gives no error text, a fixed message saying the content went to
                // drafts is used.
                if (content == null || content == string.Empty)
                {
                    content = "  发送失败,已经将内容保存到草稿箱。";
                }
            }
            Deployment.Current.Dispatcher.BeginInvoke(() => App.GlobalMessage(content));
        }

        public void OnFeedbackCompleted(HttpWorkerResponse response)
        {
            // Only a fixed success or failure message is shown; the API's error text is not used
            // here.
            string content = Succeeded(_feedback, response) ? "反馈已发送,谢谢!" : "反馈发送失败";
            Deployment.Current.Dispatcher.BeginInvoke(() => App.GlobalMessage(content));
        }
        #endregion
    }
}
