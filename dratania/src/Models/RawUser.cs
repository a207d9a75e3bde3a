/*
 * Holds one user's profile as read from a JSON user object and fills ProfileImageUI with a cached
 * or downloaded avatar. Assigning profile_image_url queues LoadThumbnailPic on the thread pool
 * unless ManualDownloadImage is set. That path shows the default picture, then the file under
 * \Cache\UserPic if it exists, and otherwise downloads the image and caches it. In manual mode a
 * DownloadImageAPI is built instead, and its result goes to DownloadImageCompleted. Every
 * ProfileImageUI assignment here is posted to the dispatcher, so that property always changes on
 * the UI thread. GetSimpleUser turns the record into a lighter SimpleUser.
 */
using System;
using System.ComponentModel;
using System.Device.Location;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using dratania.Models.NetWorker;
using Newtonsoft.Json.Linq;
using dratania.APIs;


namespace dratania.Models
{
    /// <summary>
    /// Only following, NameUI, VerifiedtypeUI and ProfileImageUI raise PropertyChanged, so changing
    /// any other field after construction does not refresh bound views.
    /// </summary>
    public class RawUser : INotifyPropertyChanged, IGetUser, IGetSimpleUser
    {
        /// <summary>
        /// Carries only a display name, and id is the literal "empty". profile_image_url stays
        /// null, so no image load is queued and ProfileImageUI stays null.
        /// </summary>
        public static RawUser CreateEmptyUser(string userName)
        {
            return new RawUser(userName);
        }
        public static RawUser CreateDeletedUser()
        {
            return new RawUser();
        }
        /// <summary>
        /// Parses the same fields as the public JToken constructor, but leaves avatar loading to
        /// DownloadImageAPI instead of the automatic thread-pool load.
        /// </summary>
        public static RawUser CreateUserWithManualDownloadImage(JToken user)
        {
            return new RawUser(user, true);
        }
        /// <summary>
        /// A separate generator per instance supplies the 0–999 ms delays used in load_localPic and
        /// OnProfileImageDownloaded.
        /// </summary>
        Random random = new Random();
        private RawUser(String userName)
        {
            this.id = "empty";
            this.name = userName;
            ManualDownloadImage = false;
        }
        private RawUser()
        {
            this.id = String.Empty;
            // The same fixed display text is used for both the screen name and the display name.
            this.screen_name = "此用户已删除";
            this.name = "此用户已删除";
            this.province = String.Empty;
            this.city = String.Empty;
            this.location = String.Empty;
            this.description = String.Empty;
            this.url = String.Empty;
            // ManualDownloadImage is still false here, so this empty assignment queues
            // LoadThumbnailPic. That method shows the default picture and never downloads, because
            // the url is empty.
            this.profile_image_url = String.Empty;
            this.DownloadImageAPI = null;
            this.domain = String.Empty;
            this.gender = String.Empty;
            this.followers_count = String.Empty;
            this.friends_count = String.Empty;
            this.statuses_count = String.Empty;
            this.favourites_count = String.Empty;
            this.created_at = String.Empty;
            this.following = false;
            this.allow_all_act_msg = String.Empty;
            this.remark = String.Empty;
            this.geo_enabled = String.Empty;
            this.verified = false;
            this.allow_all_comment = String.Empty;
            this.avatar_large = String.Empty;
            this.verified_reason = String.Empty;
            this.follow_me = false;
            this.online_status = String.Empty;
            this.bi_followers_count = String.Empty;
            // -1 is used here because every other constructor reads verified_type from the JSON.
            this.verified_type = -1;
        }
        private RawUser(JToken user,bool isManual)
        {
            try
            {
                // This must be set before profile_image_url below. Its setter reads
                // ManualDownloadImage, and a true value keeps the thread-pool load from being
                // queued.
                this.ManualDownloadImage = isManual;
                // A missing key makes the indexer return null and ToString throw. The catch then
                // leaves this field and all later ones at their defaults, and construction still
                // completes.
                this.id = user["id"].ToString();
                this.screen_name = user["screen_name"].ToString();
                this.name = user["name"].ToString();
                this.province = user["province"].ToString();
                this.city = user["city"].ToString();
                this.location = user["location"].ToString();
                this.description = user["description"].ToString();
                this.url = user["url"].ToString();
                this.profile_image_url = user["profile_image_url"].ToString();
                // This is built after profile_image_url so it receives the url just parsed. It
                // uses the same \Cache\UserPic folder that the cache reads use, and routes
                // completion to DownloadImageCompleted.
                this.DownloadImageAPI = new DownLoadImageAPI(null, DownloadImageCompleted, profile_image_url, "\\Cache\\UserPic");
                this.domain = user["domain"].ToString();
                this.gender = user["gender"].ToString();
                this.followers_count = user["followers_count"].ToString();
                this.friends_count = user["friends_count"].ToString();
                this.statuses_count = user["statuses_count"].ToString();
                this.favourites_count = user["favourites_count"].ToString();
                this.created_at = user["created_at"].ToString();
                this.following = user["following"].ToObject<bool>();
                this.allow_all_act_msg = user["allow_all_act_msg"].ToString();
                // remark is the one key allowed to be absent; it becomes an empty string instead
                // of ending the parse.
                this.remark = user["remark"] == null ? String.Empty : user["remark"].ToString();
                this.geo_enabled = user["geo_enabled"].ToString();
                this.verified = user["verified"].ToObject<bool>();
                this.allow_all_comment = user["allow_all_comment"].ToString();
                this.avatar_large = user["avatar_large"].ToString();
                this.verified_reason = user["verified_reason"].ToString();
                this.follow_me = user["follow_me"].ToObject<bool>();
                this.online_status = user["online_status"].ToString();
                this.bi_followers_count = user["bi_followers_count"].ToString();
                // The setter forwards to VerifiedtypeUI, so parsing raises that property's change
                // notification.
                this.verified_type = user["verified_type"].ToObject<int>();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Copies the parsed fields only, not DownloadImageAPI or ProfileImageUI.
        /// ManualDownloadImage is set false first, so assigning profile_image_url queues a fresh
        /// thumbnail load for the copy. A null source throws on the first read, and the catch
        /// leaves the copy with default values.
        /// </summary>
        public RawUser(RawUser user)
        {
            try
            {
                this.ManualDownloadImage = false;
                this.id = user.id;
                this.screen_name = user.screen_name;
                this.name = user.name;
                this.province = user.province;
                this.city = user.city;
                this.location = user.location;
                this.description = user.description;
                this.url = user.url;
                this.profile_image_url = user.profile_image_url;
                this.domain = user.domain;
                this.gender = user.gender;
                this.followers_count = user.followers_count;
                this.friends_count = user.friends_count;
                this.statuses_count = user.statuses_count;
                this.favourites_count = user.favourites_count;
                this.created_at = user.created_at;
                this.following = user.following;
                this.allow_all_act_msg = user.allow_all_act_msg;
                this.remark = user.remark;
                this.geo_enabled = user.geo_enabled;
                this.verified = user.verified;
                this.allow_all_comment = user.allow_all_comment;
                this.avatar_large = user.avatar_large;
                this.verified_reason = user.verified_reason;
                this.follow_me = user.follow_me;
                this.online_status = user.online_status;
                this.bi_followers_count = user.bi_followers_count;
                this.verified_type = user.verified_type;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// ManualDownloadImage is false here, so the profile_image_url assignment starts the
        /// thumbnail load on a pool thread while the remaining fields are still being read.
        /// </summary>
        public RawUser(JToken user)
        {
            try
            {
                this.ManualDownloadImage = false;
                this.id = user["id"].ToString();
                this.screen_name = user["screen_name"].ToString();
                this.name = user["name"].ToString();
                this.province = user["province"].ToString();
                this.city = user["city"].ToString();
                this.location = user["location"].ToString();
                this.description = user["description"].ToString();
                this.url = user["url"].ToString();
                this.profile_image_url = user["profile_image_url"].ToString();
                this.domain = user["domain"].ToString();
                this.gender = user["gender"].ToString();
                this.followers_count = user["followers_count"].ToString();
                this.friends_count = user["friends_count"].ToString();
                this.statuses_count = user["statuses_count"].ToString();
                this.favourites_count = user["favourites_count"].ToString();
                this.created_at = user["created_at"].ToString();
                this.following = user["following"].ToObject<bool>();
                this.allow_all_act_msg = user["allow_all_act_msg"].ToString();
                this.remark = user["remark"] == null ? String.Empty : user["remark"].ToString();
                this.geo_enabled = user["geo_enabled"].ToString();
                this.verified = user["verified"].ToObject<bool>();
                this.allow_all_comment = user["allow_all_comment"].ToString();
                this.avatar_large = user["avatar_large"].ToString();
                this.verified_reason = user["verified_reason"].ToString();
                this.follow_me = user["follow_me"].ToObject<bool>();
                this.online_status = user["online_status"].ToString();
                this.bi_followers_count = user["bi_followers_count"].ToString();
                this.verified_type = user["verified_type"].ToObject<int>();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selects the avatar path. False lets the profile_image_url setter load the picture
        /// itself; true leaves that to DownloadImageAPI.
        /// </summary>
        public bool ManualDownloadImage { get; private set; }
        /// <summary>
        /// Assigned only by the manual-download constructor; null for users built any other way.
        /// </summary>
        public DownLoadImageAPI DownloadImageAPI { get; private set; }
        /// <summary>
        /// The file name is derived from profile_image_url as it is when the posted action runs.
        /// RestState runs right after posting, and for any other state code too. The posted actions
        /// capture only response, so the reset does not affect them.
        /// </summary>
        void DownloadImageCompleted(HttpWorkerResponse response)
        {
            // A state of None makes this read the image back from the cache. A completed download
            // stores response.RawBytes and then shows them.
            if (DownloadImageAPI.Error.StateCode == APIError.StateAPI.None)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                        {
                            ProfileImageUI = FileHelper.ReadImage("\\Cache\\UserPic",createImageName(profile_image_url));
                        }));
            }
            else if (DownloadImageAPI.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        FileHelper.SaveImage("\\Cache\\UserPic",createImageName(profile_image_url),response.RawBytes);
                        ProfileImageUI = ImageCache.BytesToBitmapImage(response.RawBytes);
                    }));
            }
            DownloadImageAPI.RestState();
        }
        public string id { get; set; }
        public string screen_name { get; set; }
        /// <summary>
        /// Has no storage of its own. It forwards to NameUI, so setting name raises PropertyChanged
        /// for "NameUI", not for "name".
        /// </summary>
        public string name { get { return this.NameUI; } set { NameUI = value; } }
        public string province { get; set; }
        public string city { get; set; }
        public string location { get; set; }
        public string description { get; set; }
        public string url { get; set; }
        string _profile_image_url;
        /// <summary>
        /// Every assignment, even of the same value, queues another LoadThumbnailPic while
        /// ManualDownloadImage is false. The queued argument is ignored, because that method
        /// rereads this property.
        /// </summary>
        public string profile_image_url
        {
            get { return _profile_image_url; }
            set
            {
                _profile_image_url = value;
                if (!ManualDownloadImage)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(LoadThumbnailPic, _profile_image_url);
                }
            }
        }
        public string domain { get; set; }
        public string gender { get; set; }
        public string followers_count { get; set; }
        public string friends_count { get; set; }
        public string statuses_count { get; set; }
        public string favourites_count { get; set; }
        public string created_at { get; set; }
        bool _following;
        /// <summary>
        /// Raises PropertyChanged("following") on every set, even when the value is unchanged.
        /// </summary>
        public bool following
        {
            get { return _following; }
            set { _following = value; NotifyPropertyChanged("following"); }
        }
        public string allow_all_act_msg { get; set; }
        public string remark { get; set; }
        public string geo_enabled { get; set; }
        public bool verified { get; set; }
        public string allow_all_comment { get; set; }
        public string avatar_large { get; set; }
        public string verified_reason { get; set; }
        public bool follow_me { get; set; }
        public string online_status { get; set; }
        public string bi_followers_count { get; set; }
        /// <summary>
        /// Forwards to VerifiedtypeUI, the same way name forwards to NameUI.
        /// </summary>
        public int verified_type { get { return this.VerifiedtypeUI; } set { VerifiedtypeUI = value; } }

        
        /// <summary>
        /// Holds the most recent request started by LoadThumbnailPic. OnProfileImageDownloaded
        /// checks its Error state.
        /// </summary>
        public DownLoadImageSimpleAPI SimpleDownLoadProfileImage { get; private set; }
        private int _verifiedTypeUI;
        public int VerifiedtypeUI
        {
            get
            {
                return _verifiedTypeUI;
            }
            set
            {
                _verifiedTypeUI = value;
                NotifyPropertyChanged("VerifiedtypeUI");
            }
        }
        private string _name;
        public string NameUI
        {
            get
            {
                return _name;
            }
            set
            {
                _name=value;
                NotifyPropertyChanged("NameUI");
            }
        }
        private BitmapImage _ProfileImageUI;
        public BitmapImage ProfileImageUI
        {
            get
            {
                return _ProfileImageUI;
            }
            set
            {
                _ProfileImageUI = value;
                NotifyPropertyChanged("ProfileImageUI");
            }
        }
        /// <summary>
        /// Posted to the UI thread. LoadThumbnailPic calls this first, so the default picture is
        /// queued ahead of any cached or downloaded one that later replaces it.
        /// </summary>
        private void load_defaultPic()
        {
            Deployment.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    ProfileImageUI = App.UserProfilePicDefault;
                }));
        }
        /// <summary>
        /// Returns true as soon as the cache file exists, before the image is read. It blocks the
        /// calling pool thread for a random 0–999 ms and then posts the read to the UI thread. A
        /// null result there keeps the current picture, normally the default.
        /// </summary>
        private bool load_localPic()
        {
            string imgFileName = createImageName(profile_image_url);
            if (FileHelper.FileExist("\\Cache\\UserPic", imgFileName))
            {
                Thread.Sleep(random.Next(1000));
                Deployment.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        var item = FileHelper.ReadImage("\\Cache\\UserPic", imgFileName);
                        if (item != null)
                        {
                            ProfileImageUI = item;
                        }
                    }));
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Runs on a pool thread with ob unused; the url always comes from profile_image_url.
        /// </summary>
        public void LoadThumbnailPic(object ob)
        {
            load_defaultPic();
            if (!load_localPic())
            {
                // Skips the download for a null or empty url and for any url containing ".gif";
                // those users keep the default picture.
                if (profile_image_url != null && profile_image_url != string.Empty && !profile_image_url.Contains(".gif"))
                {
                    SimpleDownLoadProfileImage = new DownLoadImageSimpleAPI(OnProfileImageDownloaded, profile_image_url);
                    SimpleDownLoadProfileImage.Working_default();
                }
            }
        }
        /// <summary>
        /// Acts only when both the HTTP response and the API state are Completed; otherwise the
        /// default picture stays. The bytes are saved on the callback's thread under the name
        /// load_localPic looks for, so the next load of this url comes from the cache. Only then
        /// come the random delay and the UI post.
        /// </summary>
        private void OnProfileImageDownloaded(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && SimpleDownLoadProfileImage.Error.StateCode == APIError.StateAPI.Completed)
            {
                FileHelper.SaveImage("\\Cache\\UserPic", createImageName(profile_image_url), response.RawBytes);
                Thread.Sleep(random.Next(1000));
                Deployment.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        var bitimage = ImageCache.BytesToBitmapImage(response.RawBytes, response.UrlSource);
                        if (bitimage != null)
                        {
                            ProfileImageUI = bitimage;
                        }
                    }));
            }
        }
        public static string createImageName(string raw)
        {
            string imgFileName = (raw ?? string.Empty).Replace("http://", "");
            imgFileName = imgFileName.Replace("/", "").Replace(":", "").Replace("?", "");
            return imgFileName;
        }
        #region NotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion



        /// <summary>
        /// Returns this same instance, not a copy.
        /// </summary>
        public RawUser GetUser()
        {
            return this;
        }

        /// <summary>
        /// Builds a new SimpleUser from the current name, id, url and verified flag. That object
        /// starts its own image load and does not follow later changes here.
        /// </summary>
        public SimpleUser GetSimpleUser()
        {
            return new SimpleUser(NameUI, id, profile_image_url, verified);
        }
    }
}
