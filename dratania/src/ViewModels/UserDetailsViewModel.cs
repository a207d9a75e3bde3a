/*
 * Backs a user profile page: it holds one user's details plus three lists (statuses, friends,
 * followers) and the API objects that fill them. Init wires in the page's list boxes and progress
 * bar, builds the request objects for the user's id and queues only the status timeline; friends
 * and followers are queued later through InvokeAPI. When only a name is known, Init first looks
 * the user up, and OnGetUserInfoCompleted performs the same wiring once the details arrive. Each
 * completion callback appends its JSON array to the matching list, and Dispose or Reset clear the
 * lists and cancel pending list requests.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using dratania.APIs;
using dratania.Models;
using dratania.Models.NetWorker;
using CaldeVia;

namespace dratania.ViewModels
{
    public class UserDetailsViewModel : INotifyPropertyChanged
    {
        public StatusesListManualDownloadImage Statuses { get; private set; }
        public UsersList Friends { get; private set; }
        public UsersList Followers { get; private set; }
        /// <summary>
        /// Shared by every list and post request built here; the by-name lookup in Init gets null
        /// instead.
        /// </summary>
        public PerformanceProgressBar ProgressBar { get; private set; }

        private SensoryListBox _lb_StatusList;
        /// <summary>
        /// The list box setters raise no PropertyChanged; the view model keeps these references so
        /// it can hook their ToBottom callbacks.
        /// </summary>
        public SensoryListBox LB_StatusList
        {
            get { return _lb_StatusList; }
            set
            {
                _lb_StatusList = value;
            }
        }

        private SensoryListBox _lb_Followers;
        public SensoryListBox LB_Followers
        {
            get { return _lb_Followers; }
            set
            {
                _lb_Followers = value;
            }
        }

        private SensoryListBox _lb_Friends;
        public SensoryListBox LB_Friends
        {
            get { return _lb_Friends; }
            set
            {
                _lb_Friends = value;
            }
        }
        private UserSingleDetailAPI _getUserInfo;
        private StatusUsersAPI _getStatuses;
        private UserListAPI _getFollowers;
        private UserListAPI _getFriends;
        private PostStringAPI _addFriend;
        private PostStringAPI _delFriend;
        /// <summary>
        /// Created together with the list requests, so it stays null until the user's id is known.
        /// </summary>
        private APITaskQueue _netTaskQueue;

        private UserDetails _userInfo;
        /// <summary>
        /// The only property here that raises PropertyChanged, so replacing the whole details
        /// object is what refreshes bindings to it.
        /// </summary>
        public UserDetails UserInfo
        {
            get { return _userInfo; }
            set
            {
                _userInfo = value;
                NotifyPropertyChanged("UserInfo");
            }
        }

        /// <summary>
        /// The lists exist before Init so the page can bind to them early; Init recreates any that
        /// Dispose set to null.
        /// </summary>
        public UserDetailsViewModel()
        {
            Statuses = new StatusesListManualDownloadImage("\\Cache\\StatusImage", StatusPicSize.thumbnail);
            Followers = new UsersList();
            Friends = new UsersList();
        }

        public void Init(
            RawUser userinfo,
            SensoryListBox statusList,
            SensoryListBox friendsList,
            SensoryListBox followersList,
            PerformanceProgressBar progress)
        {
            LB_StatusList = statusList;
            LB_Friends = friendsList;
            LB_Followers = followersList;
            ProgressBar = progress;
            // After Dispose nulled the lists, a reused view model needs fresh ones before any
            // callback can add data.
            if (Statuses == null)
            {
                Statuses = new StatusesListManualDownloadImage("\\Cache\\StatusImage", StatusPicSize.thumbnail);
            }
            if (Followers == null)
            {
                Followers = new UsersList();
            }
            if (Friends == null)
            {
                Friends = new UsersList();
            }
            // The id "empty" marks a user known only by name: fetch the details by name and
            // return, leaving every other request unbuilt until OnGetUserInfoCompleted runs.
            if (userinfo.id == "empty")
            {
                _getUserInfo = UserSingleDetailAPI.CreateUserSingleDetailAPI_With_Name(null,
                                                                               OnGetUserInfoCompleted,
                                                                               "https://api.weibo.com/2/users/show.json",
                                                                               userinfo.name);
                _getUserInfo.Working_default();
                return;
            }
            // User pictures for the details object are cached under this folder; status thumbnails
            // use the folder given to the Statuses list.
            UserInfo = new UserDetails(userinfo, "\\Cache\\UserPic");
            _netTaskQueue = new APITaskQueue();
            _getStatuses = new StatusUsersAPI(ProgressBar,
                                              OnGetStatusesCompleted,
                                              "https://api.weibo.com/2/statuses/user_timeline.json",
                                              UserInfo.UserInfo.id);
            _getFollowers = new UserListAPI
                (ProgressBar,
                 OnFollowersCompleted,
                 "https://api.weibo.com/2/friendships/followers.json",
                 UserInfo.UserInfo.id);
            // Both user lists get CountofPage "12" before their first request is queued, so every
            // page they fetch uses the same value.
            _getFollowers.CountofPage = "12";
            _getFriends = new UserListAPI
                (ProgressBar,
                 OnFriendsCompleted,
                 "https://api.weibo.com/2/friendships/friends.json",
                 UserInfo.UserInfo.id);
            _getFriends.CountofPage = "12";
            _addFriend = new PostStringAPI
                (ProgressBar,
                 OnAddFriendsCompleted,
                "https://api.weibo.com/2/friendships/create.json");
            _delFriend = new PostStringAPI(ProgressBar,
                                           OnDelFriendsCompleted,
                                           "https://api.weibo.com/2/friendships/destroy.json");
            // Scrolling a list box to its end calls these, so statuses page backwards with
            // Get_Earlier and the user lists fetch further pages with Get_More.
            LB_StatusList.ToBottom = _getStatuses.Get_Earlier;
            LB_Followers.ToBottom = _getFollowers.Get_More;
            LB_Friends.ToBottom = _getFriends.Get_More;
            // Only the timeline starts now; friends and followers wait until InvokeAPI asks for
            // them.
            _netTaskQueue.Add(_getStatuses, _getStatuses.Working_default);
        }

        /// <summary>
        /// Empties the lists and sets them to null, then cancels the three list requests (not yet
        /// built while a user opened by name is still being looked up). The null lists make any
        /// callback that is still in flight skip adding its data.
        /// </summary>
        public void Dispose()
        {
            Statuses.Clear();
            Followers.Clear();
            Friends.Clear();
            Followers = null;
            Friends = null;
            Statuses = null;
            _getStatuses?.CancelWork();
            _getFollowers?.CancelWork();
            _getFriends?.CancelWork();
            GC.Collect();
        }

        /// <summary>
        /// Unlike Dispose, this keeps the list objects, so bindings stay attached and later
        /// callbacks can still add into them.
        /// </summary>
        public void Reset()
        {
            Statuses.Clear();
            Followers.Clear();
            Friends.Clear();
            _getStatuses?.CancelWork();
            _getFollowers?.CancelWork();
            _getFriends?.CancelWork();
            GC.Collect();
        }

        public void AddorDelFriends(String tag)
        {
            // Only a tag equal to this literal sends the create request; any other value, null
            // included, sends destroy. Both bodies are the same form-encoded string made of the
            // current account's decoded token and the shown user's uid.
            if (tag == "关注")
            {
                string add_data = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&uid=" +
                                  UserInfo.UserInfo.id;
                _addFriend.PostData = add_data;
                _addFriend.Working_default();
            }
            else
            {
                string del_data = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&uid=" +
                                  UserInfo.UserInfo.id;
                _delFriend.PostData = del_data;
                _delFriend.Working_default();
            }
        }

        /// <summary>
        /// A request is queued only if its list is still empty and it isn't already in the queue,
        /// so returning to a tab whose data is loaded or pending does nothing. Tags other than the
        /// two cases are ignored.
        /// </summary>
        public void InvokeAPI(string apiTag)
        {
            switch (apiTag)
            {
                case "friends":
                    // The _getFriends null check runs before the queue lookup, and both stay null
                    // until the user id is known, so the short-circuit keeps _netTaskQueue
                    // untouched while a by-name lookup is still pending.
                    if (Friends.Count == 0 && _getFriends != null &&
                        !_netTaskQueue.Contains(_getFriends.Working_default))
                    {
                        _netTaskQueue.Add(_getFriends, _getFriends.Working_default);
                    }
                    break;
                case "followers":
                    // Same guard as the friends case, written as nested ifs: the null check on
                    // _getFollowers keeps the queue lookup from running while the queue is still
                    // null.
                    if (Followers.Count == 0 && _getFollowers != null)
                    {
                        if (!_netTaskQueue.Contains(_getFollowers.Working_default))
                        {
                            _netTaskQueue.Add(_getFollowers, _getFollowers.Working_default);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Data is appended only when both the transport and the API error state report completion
        /// and the list still exists; RestState runs on every outcome, including failures and calls
        /// that arrive after Dispose.
        /// </summary>
        private void OnGetStatusesCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _getStatuses.Error.StateCode == APIError.StateAPI.Completed
                && Statuses != null)
            {
                Statuses.Add(response.RawAsJarray);
            }
            _getStatuses.RestState();
        }

        private void OnFriendsCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _getFriends.Error.StateCode == APIError.StateAPI.Completed
                && Friends != null)
            {
                Friends.Add(response.RawAsJarray);
            }
            _getFriends.RestState();
        }

        private void OnFollowersCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _getFollowers.Error.StateCode == APIError.StateAPI.Completed
                && Followers != null)
            {
                Followers.Add(response.RawAsJarray);
            }
            _getFollowers.RestState();
        }


        /// <summary>
        /// No list is touched here; success only flips the user's following flag, and no RestState
        /// call follows either outcome.
        /// </summary>
        private void OnAddFriendsCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
                && _addFriend.Error.StateCode == APIError.StateAPI.Completed)
            {
                // The flag is changed through the UI dispatcher so bindings on the details object
                // update on the UI thread.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    UserInfo.UserInfo.following = true;
                });
            }
        }

        private void OnDelFriendsCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed
             && _delFriend.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    UserInfo.UserInfo.following = false;
                });
            }
        }

        /// <summary>
        /// Reached only through the by-name path of Init. The null-list checks drop the result if
        /// Dispose ran while the lookup was in flight.
        /// </summary>
        private void OnGetUserInfoCompleted(HttpWorkerResponse response)
        {
            RawUser userinfo = null;
            if (response.ResponseStatus == ResponseStatus.Completed
                && _getUserInfo.Error.StateCode == APIError.StateAPI.Completed
                && Statuses != null 
                && Friends != null 
                && Followers != null)
            {
                userinfo = new RawUser(response.RawAsJtoken);
                // Replaces the top entry of the shared user stack with the full record, so it
                // holds the real id rather than the name-only entry.
                App.ViewModel.StackRawUser.Pop();
                App.ViewModel.StackRawUser.Push(userinfo);
                if (userinfo != null)
                {
                    // The rebuild is posted to the UI dispatcher and repeats Init from UserInfo
                    // onwards, reusing the list box references and progress bar that Init stored
                    // before returning early.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        UserInfo = new UserDetails(userinfo, "\\Cache\\UserPic");
                        _netTaskQueue = new APITaskQueue();
                        _getStatuses = new StatusUsersAPI(ProgressBar,
                                                          OnGetStatusesCompleted,
                                                          "https://api.weibo.com/2/statuses/user_timeline.json",
                                                          UserInfo.UserInfo.id);
                        _getFollowers = new UserListAPI
                            (ProgressBar,
                             OnFollowersCompleted,
                             "https://api.weibo.com/2/friendships/followers.json",
                             UserInfo.UserInfo.id);
                        _getFollowers.CountofPage = "12";
                        _getFriends = new UserListAPI
                            (ProgressBar,
                             OnFriendsCompleted,
                             "https://api.weibo.com/2/friendships/friends.json",
                             UserInfo.UserInfo.id);
                        _getFriends.CountofPage = "12";
                        _addFriend = new PostStringAPI
                            (ProgressBar,
                             OnAddFriendsCompleted,
                             "https://api.weibo.com/2/friendships/create.json");
                        _delFriend = new PostStringAPI(ProgressBar,
                                                       OnDelFriendsCompleted,
                                                       "https://api.weibo.com/2/friendships/destroy.json");
                        LB_StatusList.ToBottom = _getStatuses.Get_Earlier;
                        LB_Followers.ToBottom = _getFollowers.Get_More;
                        LB_Friends.ToBottom = _getFriends.Get_More;
                        _netTaskQueue.Add(_getStatuses, _getStatuses.Working_default);
                    });
                    
                }
            }

            // Reached on every outcome, whether or not the details were used.
            _getUserInfo.RestState();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
