/*
 * Backs a search page that works in three modes: common search of statuses and users, topic search
 * of statuses, and mention picking from recently mentioned and followed users. InitState must run
 * before Search or SeachPinYin, because it sets the mode, shares the progress bar and binds each
 * list box's ToBottom to an API object's Get_More so scrolling to the end fetches the next page.
 * API replies come back through the On...Completed callbacks, which append to Statuses or Users.
 * Users is changed on the UI thread through the Dispatcher. Followed and recently mentioned users
 * are cached in settings under keys suffixed with the current account's Uid.
 */
using System.Collections.ObjectModel;
using dratania.APIs;
using dratania.Models;
using dratania.Models.NetWorker;
using Microsoft.Phone.Controls;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using CaldeVia;
using System;
using System.Linq;
using Newtonsoft.Json;

namespace dratania.ViewModels
{
    public class SearchViewModel : INotifyPropertyChanged
    {
        #region Vars
        SearchAPI _searchUsers, _searchStatus;
        UserListAPI _getfriends;
        SearchUserSuggestion _getSuggestions;
        /// <summary>
        /// Flat list of followed users used only for pinyin filtering; it is filled both from the
        /// settings cache and from friends API replies.
        /// </summary>
        MentionedUserList _tmpFriendsList;
        #endregion
        public StatusesList Statuses { get; private set; }
        public ObservableCollection<RawUser> Users { get; private set; }
        public MentionedUserList MentionedUsers { get; private set; }
        public ObservableCollection<SimpleUser> SearchResultList { get; private set; }

        public PerformanceProgressBar ProgressBar { get; private set; }
        public SearchMode Mode { get; private set; }

        SensoryListBox _lb_Status;
        public SensoryListBox LB_Status
        {
            get { return _lb_Status; }
            set { _lb_Status = value; }
        }

        SensoryListBox _lb_User;
        public SensoryListBox LB_User
        {
            get { return _lb_User; }
            set { _lb_User = value; }
        }

        string _title1;
        public string Title1
        {
            get { return _title1; }
            set
            {
                _title1 = value;
                NotifyPropertyChanged("Title1");
            }
        }

        string _title2;
        public string Title2
        {

            get { return _title2; }
            set { _title2 = value; NotifyPropertyChanged("Title2"); }
        }

        public Visibility MentionedListVisibility { get; private set; }
        public Visibility StatusListVisibility { get; private set; }

        public SearchViewModel()
        {
            this.Statuses = new StatusesList();
            this.Users = new ObservableCollection<RawUser>();

            // Built without a progress bar; InitState assigns the shared one later.
            _searchStatus = new SearchAPI(null, new System.Action<HttpWorkerResponse>(this.OnSearchStatusCompleted), "https://api.weibo.com/2/search/statuses.json", string.Empty, "statuses");
            _searchUsers = new SearchAPI(null, new System.Action<HttpWorkerResponse>(this.OnSearchUserCompleted), "https://api.weibo.com/2/search/users.json", string.Empty, "users");
            
            // Shares OnSearchUserCompleted with _searchUsers, which is why that callback has to
            // branch on Mode.
            _getfriends = new UserListAPI(null, new System.Action<HttpWorkerResponse>(this.OnSearchUserCompleted), "https://api.weibo.com/2/friendships/friends.json", Account.Decode(App.Accounts.CurrentUser.Uid));
            _tmpFriendsList = new MentionedUserList();

            this.MentionedUsers = new MentionedUserList();
            this.SearchResultList = new ObservableCollection<SimpleUser>();
        }

        #region Public Method
        /// <summary>
        /// state 0 selects common search, 1 mention and 2 topic; any other value only stores the
        /// progress bar and raises the visibility notifications.
        /// </summary>
        public void InitState(int state, SensoryListBox statusList, SensoryListBox usersList, PerformanceProgressBar progressbar)
        {
            this.ProgressBar = progressbar;
            // Only reaches the API objects that exist at this point, so the topic branch passes
            // ProgressBar straight to the SearchAPI it creates in place of _searchStatus.
            _searchStatus.ProgressBar = _searchUsers.ProgressBar = _getfriends.ProgressBar = this.ProgressBar;
            if (state == 0)
            {
                Title1 = LanguageResource.weibo_title;
                Title2 = LanguageResource.people_title;
                MentionedListVisibility = Visibility.Collapsed;
                StatusListVisibility = Visibility.Visible;
                Mode = SearchMode.Common;
                _lb_Status = statusList;
                _lb_User = usersList;
                // ToBottom holds a delegate bound to this particular API instance, so when
                // _searchStatus is replaced in topic mode it must be rebound, as the state 2
                // branch does.
                _lb_Status.ToBottom = _searchStatus.Get_More;
                _lb_User.ToBottom = _searchUsers.Get_More;
            }
            if (state == 1)
            {
                // The suggestion API exists only after mention mode is set up, so SeachPinYin
                // fails with a null reference in any other mode.
                _getSuggestions = new SearchUserSuggestion(null, new System.Action<HttpWorkerResponse>(this.OnGetSearchSuggestionsCompleted), "https://api.weibo.com/2/search/suggestions/at_users.json");
                Title1 = LanguageResource.recent_at_title;
                Title2 = LanguageResource.following_user_title;
                MentionedListVisibility = Visibility.Visible;
                StatusListVisibility = Visibility.Collapsed;
                Mode = SearchMode.Mention;
                _lb_User = usersList;
                _lb_User.ToBottom = _getfriends.Get_More;
            }
            if (state == 2)
            {
                MentionedListVisibility = Visibility.Collapsed;
                StatusListVisibility = Visibility.Visible;
                _searchStatus = new SearchAPI(ProgressBar, new System.Action<HttpWorkerResponse>(this.OnSearchStatusCompleted), "https://api.weibo.com/2/search/topics.json", string.Empty, "statuses");
                Mode = SearchMode.Topic;
                _lb_Status = statusList;
                _lb_Status.ToBottom = _searchStatus.Get_More;
            }
            // These two properties have private auto-setters that raise nothing, so these calls
            // are what update the bindings.
            NotifyPropertyChanged("MentionedListVisibility");
            NotifyPropertyChanged("StatusListVisibility");
        }

        public void Search(int pivotIndex, string key, bool isclearData)
        {
            switch (Mode)
            {
                case SearchMode.Common:
                case SearchMode.Topic:
                    {
                        // A null or empty key does nothing in these modes.
                        if (key != string.Empty && key != "" && key != null)
                        {
                            if (isclearData)
                            {
                                this.Users.Clear();
                                this.Statuses.Statuses.Clear();
                                // Both lists are emptied, so both searches are sent again from page 1.
                                _searchUsers.Key = _searchStatus.Key = string.Empty;
                            }
                            // Pivot 1 is the users list and any other index is the statuses list.
                            // A search is sent only when the key changes, so calling Search(1,
                            // "cat", false) twice issues one request; with isclearData set, the
                            // keys are reset first and the same key is sent again.
                            if (pivotIndex == 1)
                            {
                                if (_searchUsers.Key != key)
                                {
                                    _searchUsers.Key = key;
                                    _searchUsers.Get_More();
                                }
                            }
                            else
                            {
                                if (_searchStatus.Key != key)
                                {
                                    _searchStatus.Key = key;
                                    _searchStatus.Get_More();
                                }
                            }
                        }
                        break;
                    }
                case SearchMode.Mention:
                    // The caches are read only while the collections are empty, so revisiting
                    // pivot 0 does not add duplicates.
                    if(pivotIndex==0)
                    {
                        string tmpdata = string.Empty;
                        if(this.MentionedUsers.Count==0)
                        {
                            if ((tmpdata = FileHelper.LoadSetting("MyMentionedUser" + App.Accounts.CurrentUser.Uid) as string) != null)
                            {
                                // A new list instance replaces the property, which is why the
                                // change is announced by hand.
                                this.MentionedUsers = new MentionedUserList(JArray.Parse(tmpdata));
                                NotifyPropertyChanged("MentionedUsers");
                            }
                        }
                        if(this.Users.Count==0)
                        {
                            tmpdata = string.Empty;
                            if ((tmpdata = FileHelper.LoadSetting("MyFriends" + App.Accounts.CurrentUser.Uid) as string) != null)
                            {
                                var arr = JArray.Parse(tmpdata);
                                // MoreID is set from how many friends the cache holds, e.g. a
                                // cached array of 50 entries gives "50".
                                _getfriends.MoreID = arr.Count.ToString();
                                foreach (var item in arr)
                                {
                                    _tmpFriendsList.Add(new SimpleUser(item["name"].ToString(), item["id"].ToString(), item["profile_image_url"].ToString(), item["verified"].ToObject<bool>()));
                                    // Copying the loop variable gives each lambda its own item;
                                    // under older C# rules the foreach variable is shared, and
                                    // every queued call would otherwise see the last element.
                                    var myitem = item;
                                    // Users is bound to the UI and is changed only on the
                                    // dispatcher thread, while _tmpFriendsList is filled directly.
                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        this.Users.Add(new RawUser(myitem));
                                    });
                                }
                            }
                        }
                        
                    }
                    // Friends are fetched from the server only when nothing is loaded yet; if
                    // pivot 0 already filled Users from the cache, no request is made.
                    if (pivotIndex == 1 && this.Users.Count == 0)
                    {
                        _getfriends.Working_default();
                    }
                    break;
            }
        }

        /// <summary>
        /// SearchResultList is rebuilt on every call. Index 0 always holds the typed key as a user
        /// with an empty id. Matches from recent mentions come next, then matches from followed
        /// users. A match is a case-sensitive substring test on PinYin. Server suggestions arrive
        /// later and are inserted at index 1.
        /// </summary>
        public void SeachPinYin(string key)
        {
            this.SearchResultList.Clear();
            _getSuggestions.Key = key;
            _getSuggestions.Working_default();
            SimpleUser user = new SimpleUser(key, string.Empty, string.Empty, false);
            this.SearchResultList.Add(user);
            //1.最近提及的人
            foreach (var item in this.MentionedUsers.Users)
            {
                if (item.PinYin.Contains(key))
                {
                    this.SearchResultList.Add(item);
                }
            }

            //2.我关注的人
            foreach (var item in _tmpFriendsList.Users)
            {
                if (item.PinYin.Contains(key))
                {
                    this.SearchResultList.Add(item);
                }
            }
        }

        /// <summary>
        /// The whole updated list is written back as JSON under the same key that Search reads in
        /// mention mode.
        /// </summary>
        public void SaveMentioned(SimpleUser user)
        {
            MentionedUsers.InsertHeard(user);
            string userlist = JsonConvert.SerializeObject(this.MentionedUsers.Users);
            FileHelper.SaveDataToSetting("MyMentionedUser" + App.Accounts.CurrentUser.Uid, userlist);
        }
        #endregion

        #region Delegate Method
        private void OnSearchStatusCompleted(HttpWorkerResponse response)
        {
            // Statuses are appended only when both the HTTP status and the API's own error state
            // report completion. RestState runs on every outcome.
            if (response.ResponseStatus == ResponseStatus.Completed && this._searchStatus.Error.StateCode == APIError.StateAPI.Completed)
            {
                this.Statuses.AddToTail(response.RawAsJarray);
            }
            _searchStatus.RestState();
            
        }

        private void OnGetSearchSuggestionsCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && this._getSuggestions.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    foreach (JToken jo in response.RawAsJarray)
                    {
                        // Each reply is inserted at index 1, right after the typed key, so a reply
                        // of A then B ends up as key, B, A ahead of the local matches.
                        this.SearchResultList.Insert(1, new SimpleUser(jo["nickname"].ToString(), jo["uid"].ToString(), string.Empty, false));
                    }
                });
            }
        }

        private void OnSearchUserCompleted(HttpWorkerResponse response)
        {
            // In mention mode the reply is friends data, so it also feeds the pinyin list.
            if(this.Mode==SearchMode.Mention)
            {
                foreach (JToken jo in response.RawAsJarray)
                {
                    _tmpFriendsList.Add(new SimpleUser(jo["name"].ToString(), jo["id"].ToString(), jo["profile_image_url"].ToString(), jo["verified"].ToObject<bool>()));
                }
                // The reply is cached only when no entry exists yet, so only the first page
                // received is stored and later pages are left out.
                if (!FileHelper.HasValueSetting("MyFriends" + App.Accounts.CurrentUser.Uid))
                    FileHelper.SaveDataToSetting("MyFriends" + App.Accounts.CurrentUser.Uid, response.RawAsJarray);
            }
            // In every mode the reply is also shown in Users, one dispatcher call per user.
            foreach (JToken jo in response.RawAsJarray)
            {
                var myjo = jo;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.Users.Add(new RawUser(myjo));
                });
            }
            // Both APIs are reset because this callback cannot tell which of them produced the
            // reply.
            _getfriends.RestState();
            _searchUsers.RestState();
            
        }
        #endregion

        #region Enum
        /// <summary>
        /// The values match the state numbers passed to InitState, though InitState sets Mode in
        /// each branch instead of casting.
        /// </summary>
        public enum SearchMode
        {
            Common = 0x00,
            Mention = 0x1,
            Topic = 0x2
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
