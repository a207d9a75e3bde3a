/*
 * View model for the current user's profile. It holds user details from a cached setting and four
 * bound collections: own statuses, friends, followers and favorites. Each collection is fed by an
 * API object whose callback checks both the HTTP status and the API error state, adds the JSON
 * array, then calls RestState. InvokeAPI loads a list only when it is empty and its request is not
 * already queued. The list boxes pull further pages through actions wired in SettingListBoxAction.
 * Delete, unfavorite, comment and repost use PostStringAPI objects whose callbacks show a toast
 * through TimeLineMSG.
 */
namespace dratania.ViewModels
{
    using Microsoft.Phone.Controls;
    using Newtonsoft.Json.Linq;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using dratania.APIs;
    using dratania.Models;
    using dratania.Models.NetWorker;

    public class CurrentUserViewModelcs : INotifyPropertyChanged
    {
        // Fields
        private PostStringAPI _commentStatus;
        private PostStringAPI _deleteFavorite;
        private PostStringAPI _deleteStatus;
        private UserListAPI _getFollowers;
        private StatusFavoritesAPI _getFavoriteStatus;
        private UserListAPI _getFriends;
        private StatusUsersAPI _getStatuses;
        private PostStringAPI _repostStatus;
        /// <summary>
        /// This is created anew on each follower load while unread followers are reported.
        /// </summary>
        private PostStringAPI _setUnreadCount;
        private UserDetails _userInfo;
        /// <summary>
        /// This queue runs the list-loading requests and is also asked whether a load is already
        /// pending.
        /// </summary>
        private APITaskQueue _netTaskQueue;
        public StatusesList UsersStatuses { get; private set; }
        /// <summary>
        /// TimeLineMSG is not set here; it must be assigned before any toast-showing callback runs.
        /// </summary>
        public CaldeVia.ToastPrompt TimeLineMSG { get; set; }
        /// <summary>
        /// The same progress bar is passed to every API object except _setUnreadCount.
        /// </summary>
        public PerformanceProgressBar ProgressBar { get; private set; }
        public UsersList Friends { get; private set; }
        public UsersList Followers { get; private set; }
        public StatusesList Favorites { get; private set; }
        /// <summary>
        /// This bundles the comment and repost API objects for the comment/repost page, with null
        /// as the third argument.
        /// </summary>
        public CommentNRepostTranslate CommentNRepostTran { get; private set; }
        /// <summary>
        /// This is the backing field for PropertyChanged, read by NotifyPropertyChanged.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;

        // Events
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler expected;
                // Compare-and-swap loop: if another thread changes _propertyChanged between the read
                // and the swap, the combine is retried on the new value.
                PropertyChangedEventHandler current = this._propertyChanged;
                do
                {
                    expected = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._propertyChanged, updated, expected);
                }
                while (current != expected);
            }
            // Remove uses the same compare-and-swap loop as add, with Delegate.Remove.
            remove
            {
                PropertyChangedEventHandler expected;
                PropertyChangedEventHandler current = this._propertyChanged;
                do
                {
                    expected = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._propertyChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        // Properties
        public UserDetails UserInfo
        {
            get
            {
                return this._userInfo;
            }
            set
            {
                // The change is raised on every set, even when the same value is assigned.
                this._userInfo = value;
                this.NotifyPropertyChanged("UserInfo");
            }
        }

        // Methods
        public CurrentUserViewModelcs(CaldeVia.SensoryListBox friendsList, CaldeVia.SensoryListBox followersList, CaldeVia.SensoryListBox statusList, CaldeVia.SensoryListBox favoriteList, PerformanceProgressBar progressbar)
        {
            this.ProgressBar = progressbar;
            this.UsersStatuses = new StatusesList(string.Empty);
            this.Followers = new UsersList();
            this.Friends = new UsersList();
            this.Favorites = new StatusesList(string.Empty);
            // A saved "AccountUserInfo" plus Uid setting holding user JSON is required, because
            // JToken.Parse throws on null or malformed text and the constructor fails without it.
            string json = FileHelper.LoadSetting("AccountUserInfo" + App.Accounts.CurrentUser.Uid) as string;
            JToken token = JToken.Parse(json);
            this.UserInfo = new UserDetails(token, @"\Cache\UserPic");
            this._netTaskQueue = new APITaskQueue();
            // The status and user-list requests use the loaded user's id, so UserInfo must be set
            // before them.
            this._getStatuses = new StatusUsersAPI(this.ProgressBar, new Action<HttpWorkerResponse>(this.OnUsersAllStatusesCompleted), "https://api.weibo.com/2/statuses/user_timeline.json", this.UserInfo.UserInfo.id);
            this._getFavoriteStatus = new StatusFavoritesAPI(this.ProgressBar, new Action<HttpWorkerResponse>(this.OnGetFavoritesCompleted), "https://api.weibo.com/2/favorites.json");
            this._getFollowers = new UserListAPI(this.ProgressBar, new Action<HttpWorkerResponse>(this.OnFollowersCompleted), "https://api.weibo.com/2/friendships/followers.json", this.UserInfo.UserInfo.id);
            // Friends and followers are requested 12 per page.
            this._getFollowers.CountofPage = "12";
            this._getFriends = new UserListAPI(this.ProgressBar, new Action<HttpWorkerResponse>(this.OnFriendsCompleted), "https://api.weibo.com/2/friendships/friends.json", this.UserInfo.UserInfo.id);
            this._getFriends.CountofPage = "12";
            this._deleteFavorite = new PostStringAPI(this.ProgressBar, new Action<HttpWorkerResponse>(this.OnDeleteFavoriteCompleted), "https://api.weibo.com/2/favorites/destroy.json");
            this._deleteStatus = new PostStringAPI(this.ProgressBar, new Action<HttpWorkerResponse>(this.OnDeleteStatusCompleted), "https://api.weibo.com/2/statuses/destroy.json");
            // This runs before _repostStatus and _commentStatus exist, and touches only the list
            // APIs created above.
            this.SettingListBoxAction(friendsList, followersList, statusList, favoriteList);
            this._repostStatus = new PostStringAPI(this.ProgressBar, new Action<HttpWorkerResponse>(this.OnRepostStatusCompleted), "https://api.weibo.com/2/statuses/repost.json");
            this._commentStatus = new PostStringAPI(this.ProgressBar, new Action<HttpWorkerResponse>(this.OnCommentStatusCompleted), "https://api.weibo.com/2/comments/create.json");
            this.CommentNRepostTran = new CommentNRepostTranslate(this._commentStatus, this._repostStatus, null);
        }

        public void SettingListBoxAction(CaldeVia.SensoryListBox friendsList, CaldeVia.SensoryListBox followersList, CaldeVia.SensoryListBox statusList, CaldeVia.SensoryListBox favoriteList)
        {
            // Reset clears statuses, followers and friends, but not favorites, before the actions
            // are rewired.
            this.Reset();
            friendsList.ToBottom = new Action(this._getFriends.Get_More);
            followersList.ToBottom = new Action(this._getFollowers.Get_More);
            // The status list is the only one with a top action; OnUsersAllStatusesCompleted
            // routes its results by isLast.
            statusList.ToTop = new Action(this._getStatuses.Get_Last);
            statusList.ToBottom = new Action(this._getStatuses.Get_Earlier);
            favoriteList.ToBottom = new Action(this._getFavoriteStatus.Get_More);
        }

        public void Delete(RawStatus data)
        {
            // The decoded token and the status id go in the POST body, and the outcome arrives in
            // OnDeleteStatusCompleted.
            this._deleteStatus.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + data.id;
            this._deleteStatus.Working_default();
        }

        public void DeleteStatusFromList(string id)
        {
            // The removal is posted to the UI dispatcher because UsersStatuses is bound to a list.
            Deployment.Current.Dispatcher.BeginInvoke(() => this.UsersStatuses.Remove(id));
        }

        public void CancelFavoriteFromList(string id)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => this.Favorites.Remove(id));
        }

        /// <summary>
        /// Dispose nulls three collections but not Favorites, and cancels only the four list
        /// requests. Reset and InvokeAPI on those lists must not be called after it.
        /// </summary>
        public void Dispose()
        {
            this.UsersStatuses = null;
            this.Followers = null;
            this.Friends = null;
            this._getStatuses.CancelWork();
            this._getFavoriteStatus.CancelWork();
            this._getFollowers.CancelWork();
            this._getFriends.CancelWork();
        }

        public void RemoveFavorite(RawStatus status)
        {
            this._deleteFavorite.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + status.id;
            this._deleteFavorite.Working_default();
        }

        public void Reset()
        {
            this.UsersStatuses.Statuses.Clear();
            this.Followers.Clear();
            this.Friends.Clear();
        }

        public void InvokeAPI(string apiTag)
        {
            switch (apiTag)
            {
                case "friends":
                    // A list loads only if it is empty and _netTaskQueue.Contains reports its
                    // Working_default as not queued, so a repeat request while loading adds
                    // nothing.
                    if ((this.Friends.Count == 0) && (this._getFriends != null)&&!_netTaskQueue.Contains(this._getFriends.Working_default))
                    {
                        _netTaskQueue.Add(this._getFriends, this._getFriends.Working_default);
                    }
                    return;

                case "followers":
                    if ((this.Followers.Count == 0) && (this._getFollowers != null) && !_netTaskQueue.Contains(this._getFollowers.Working_default))
                    {
                        // When NotifyCount reports unread followers, a type=follower request to
                        // set_count is sent before loading; it has no progress bar or callback.
                        if ((App.ViewModel.NotifyCount != null) &&
                            ((App.ViewModel.NotifyCount.follower.ToInt32() > 0)))
                        {
                            _setUnreadCount = new PostStringAPI(null, null, "https://rm.api.weibo.com/2/remind/set_count.json");
                            _setUnreadCount.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&type=follower";
                            _setUnreadCount.Working_default();
                        }
                        this._netTaskQueue.Add(this._getFollowers, this._getFollowers.Working_default);
                    }
                    return;

                case "status":
                    if (this._getStatuses != null)
                    {
                        // Once statuses are loaded, "status" does nothing; newer items come only
                        // through the list's top action.
                        if (!_netTaskQueue.Contains(this._getStatuses.Working_default) && (this.UsersStatuses.Statuses.Count == 0))
                        {
                            this._netTaskQueue.Add(this._getStatuses, this._getStatuses.Working_default);
                        }
                        return;
                    }
                    return;

                case "favorite":
                    if (this._getFavoriteStatus != null)
                    {
                        if (!_netTaskQueue.Contains(this._getFavoriteStatus.Working_default) && this.Favorites.Statuses.Count == 0)
                        {
                            this._netTaskQueue.Add(this._getFavoriteStatus, this._getFavoriteStatus.Working_default);
                        }
                    }
                    return;
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            PropertyChangedEventHandler handler = this._propertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnCommentStatusCompleted(HttpWorkerResponse response)
        {
            // Both the transport status and the API's own error state must report completion
            // before the "comment succeeded" toast shows.
            if ((response.ResponseStatus == ResponseStatus.Completed) && (this._commentStatus.Error.StateCode == APIError.StateAPI.Completed))
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.TimeLineMSG.MessageContent = "评论成功!";
                    this.TimeLineMSG.isShowed = true;
                });
            }
            // RestState runs on every outcome, so the API object is ready again even after a
            // failure.
            this._commentStatus.RestState();
        }

        private void OnDeleteFavoriteCompleted(HttpWorkerResponse response)
        {
            if ((response.ResponseStatus == ResponseStatus.Completed) && (this._deleteFavorite.Error.StateCode == APIError.StateAPI.Completed))
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // The response's "status" object identifies the favorite to remove, and the
                    // toast reports removal from the favorites list.
                    this.Favorites.Remove(response.RawAsJobject["status"] as JObject);
                    this.TimeLineMSG.MessageContent = "已从我的收藏列表中删除";
                    this.TimeLineMSG.isShowed = true;
                });
            }
            this._deleteFavorite.RestState();
        }

        private void OnDeleteStatusCompleted(HttpWorkerResponse response)
        {
            if ((response.ResponseStatus == ResponseStatus.Completed) && (this._deleteStatus.Error.StateCode == APIError.StateAPI.Completed))
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // The whole response object is passed to Remove, unlike the "status" field
                    // used for favorites.
                    this.UsersStatuses.Remove(response.RawAsJobject);
                    this.TimeLineMSG.MessageContent = LanguageResource.delete_success_title;
                    this.TimeLineMSG.isShowed = true;
                });
            }
            this._deleteStatus.RestState();
        }

        private void OnFollowersCompleted(HttpWorkerResponse response)
        {
            if ((response.ResponseStatus == ResponseStatus.Completed) && (this._getFollowers.Error.StateCode == APIError.StateAPI.Completed))
            {
                // The results are added without the dispatcher, unlike the removals above.
                this.Followers.Add(response.RawAsJarray);
            }
            this._getFollowers.RestState();
        }

        private void OnFriendsCompleted(HttpWorkerResponse response)
        {
            if ((response.ResponseStatus == ResponseStatus.Completed) && (this._getFriends.Error.StateCode == APIError.StateAPI.Completed))
            {
                this.Friends.Add(response.RawAsJarray);
            }
            this._getFriends.RestState();
        }

        private void OnGetFavoritesCompleted(HttpWorkerResponse response)
        {
            if ((response.ResponseStatus == ResponseStatus.Completed) && (this._getFavoriteStatus.Error.StateCode == APIError.StateAPI.Completed))
            {
                // Each page of favorites is appended through AddToTailFromFavorites.
                this.Favorites.AddToTailFromFavorites(response.RawAsJarray);
            }
            this._getFavoriteStatus.RestState();
        }

        private void OnRepostStatusCompleted(HttpWorkerResponse response)
        {
            if ((response.ResponseStatus == ResponseStatus.Completed) && (this._repostStatus.Error.StateCode == APIError.StateAPI.Completed))
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.TimeLineMSG.MessageContent = "转发成功!";
                    this.TimeLineMSG.isShowed = true;
                });
            }
            this._repostStatus.RestState();
        }

        private void OnUsersAllStatusesCompleted(HttpWorkerResponse response)
        {
            if ((response.ResponseStatus == ResponseStatus.Completed) && (this._getStatuses.Error.StateCode == APIError.StateAPI.Completed))
            {
                // With isLast set, an empty list is filled with Add, and a list that already holds
                // statuses gets the new ones inserted at the head. Otherwise the results are
                // appended at the tail.
                if (this._getStatuses.isLast)
                {
                    if (this.UsersStatuses.Statuses.Count == 0)
                    {
                        this.UsersStatuses.Add(response.RawAsJarray);
                    }
                    else
                    {
                        this.UsersStatuses.InsertToHead(response.RawAsJarray);
                    }
                }
                else
                {
                    this.UsersStatuses.AddToTail(response.RawAsJarray);
                }
            }
            this._getStatuses.RestState();
        }
    }
}
