/*
 * Turns one status object from a JSON feed, or an existing status, into a bindable view model
 * whose raw field setters also fill display values such as TextUI, CreatedAtUI, SourceUI,
 * ResportsCommentsUI and the picture visibilities. Setting thumbnail_pic may start loading the
 * picture through PicOption, so constructors assign _cachePath, ManualDownloadImage and user
 * before it. Pictures are read from a file cache under _cachePath when present, otherwise
 * downloaded, saved there and handed to ThumbnailPicUI on the UI dispatcher. A retweet is built as
 * a nested RawStatus, and ClosePic and OpenPic recurse into it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Newtonsoft.Json.Linq;
using dratania.APIs;
using System.ComponentModel;
using System.Globalization;
using dratania.Models.NetWorker;
using System.Threading;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;

namespace dratania.Models
{
    public class RawStatus : INotifyPropertyChanged, IGetUser, IGetStatus
    {
        /// <summary>
        /// Picks which picture URL setImageUrl uses; only the manual constructor sets it, so the
        /// other constructors leave the enum's default value.
        /// </summary>
        private StatusPicSize _downloadImageSize;

        /// <summary>
        /// A token whose "deleted" field is "1" keeps only text and id, and setDefaultValue empties
        /// the rest. If any field read throws, the catch swallows it and the object keeps only the
        /// fields set before that point.
        /// </summary>
        public RawStatus(JToken status,string cachePath)
        {
            try
            {
               
                // Must be set before thumbnail_pic, whose setter calls PicOption; false there lets
                // PicOption start loading the picture at once.
                this.ManualDownloadImage = false;
                // Set early because PicOption and the download callbacks read and write the
                // picture cache under this path.
                _cachePath = cachePath;
                if (status["deleted"] != null && status["deleted"].ToString() == "1")
                {
                    // text is set before setDefaultValue assigns the placeholder user, so the text
                    // setter sees no user and TextUI stays the bare text with no "@name:" prefix.
                    this.text = status["text"].ToString();
                    this.id = status["id"].ToString();
                    setDefaultValue();
                    return;
                }
                this.id = status["id"].ToString();
                this.favorited = status["favorited"].ToObject<Boolean>();
                this.truncated = status["truncated"].ToString();
                this.in_reply_to_status_id = status["in_reply_to_status_id"].ToString();
                this.in_reply_to_user_id = status["in_reply_to_user_id"].ToString();
                this.in_reply_to_screen_name = status["in_reply_to_screen_name"].ToString();

                // A JSON null here reads as an empty string, so geo stays null; only a token with
                // content is parsed into a Location.
                if (status["geo"].ToString() != string.Empty)
                {
                    this.geo = new Location(status["geo"]);
                }
                this.mid = status["mid"].ToString();
                // user is assigned before text so the text setter can prefix TextUI with the
                // author; for example, name "abc" and text "hi" give "@abc:hi".
                this.user = new RawUser(status["user"]);
                this.created_at = status["created_at"].ToString();
                this.text = status["text"].ToString();
                this.source = status["source"].ToString();
                // reposts_count is set before comments_count; while comments_count is still null
                // the combined line reads "转发:5 | 评论:", and the next assignment completes it as
                // "转发:5 | 评论:2".
                this.reposts_count = status["reposts_count"].ToString();
                this.comments_count = status["comments_count"].ToString();
                // The picture and annotation keys may be absent, so a missing key becomes an empty
                // string rather than null.
                this.bmiddle_pic = status["bmiddle_pic"] == null ? string.Empty : status["bmiddle_pic"].ToString();
                this.original_pic = status["original_pic"] == null ? string.Empty : status["original_pic"].ToString();
                // Assigning thumbnail_pic sets HasPicUI and IsGif and may start loading the
                // picture, which is why it comes after ManualDownloadImage and _cachePath.
                this.thumbnail_pic = status["thumbnail_pic"] == null ? string.Empty : status["thumbnail_pic"].ToString();
                this.annotations = status["annotations"] == null ? string.Empty : status["annotations"].ToString();

                // Comes after thumbnail_pic because the setter's tip check reads this status's own
                // thumbnail; a missing or empty retweet token gives null and collapses the retweet
                // area.
                this.retweeted_status = RawStatus.CreateRawStatus(status["retweeted_status"], _cachePath);
            }
            catch 
            {
            }
        }
        /// <summary>
        /// Returns null for a null token, as from a missing key, or for a token with no children
        /// such as an empty object, so callers get null instead of an empty status.
        /// </summary>
        public static RawStatus CreateRawStatus(JToken status, string cachePath)
        {
         
            if (status== null || !status.HasValues)
            {
                return null;
            }
            return new RawStatus(status,cachePath);
        }

        /// <summary>
        /// Same null rule as CreateRawStatus, but the status and its retweet are built in manual
        /// mode, so PicOption loads nothing and the picture of the chosen size waits in
        /// DownloadImageAPI.
        /// </summary>
        public static RawStatus CreateRawStatusWithManualDownloadImage(JToken status, StatusPicSize picsize, string cachePath)
        {
            if (status == null || !status.HasValues)
            {
                return null;
            }
            return new RawStatus(status, picsize, cachePath, true);
        }

        /// <summary>
        /// Per-status source of the random delay, from 0 to 999 ms, before a loaded picture is
        /// shown.
        /// </summary>
        private Random random = new Random();

        /// <summary>
        /// Copies another status through the same setters, so display values are rebuilt and, with
        /// ManualDownloadImage false, the thumbnail starts loading again. The user is copied into a
        /// new RawUser, the retweet is copied recursively with its own cache path, and
        /// _downloadImageSize keeps its default.
        /// </summary>
        public RawStatus(RawStatus status, string cachePath)
        {
            try { 
            this.ManualDownloadImage = false;
            _cachePath = cachePath;
            this.id = status.id;
            this.favorited = status.favorited;
            this.truncated = status.truncated;
            this.in_reply_to_status_id = status.in_reply_to_status_id;
            this.in_reply_to_user_id = status.in_reply_to_user_id;
            this.in_reply_to_screen_name = status.in_reply_to_screen_name;

            this.geo = status.geo;
            this.mid = status.mid;
            this.user = new RawUser(status.user);
            this.created_at = status.created_at;
            this.text = status.text;
            this.source = status.source;
            this.reposts_count = status.reposts_count;
            this.comments_count = status.comments_count;
            this.bmiddle_pic = status.bmiddle_pic;
            this.original_pic = status.original_pic;
            this.annotations = status.annotations;
            this.thumbnail_pic = status.thumbnail_pic;
            if (status.retweeted_status != null)
            {
                this.retweeted_status = new RawStatus(status.retweeted_status, status.retweeted_status.CachePath);
            }
            else
            {
                this.retweeted_status = null;
            } 
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Works like the JSON constructor but first stores the manual flag and picture size, then
        /// calls setImageUrl once every picture URL is known; the retweet is built in the same mode
        /// with the same size and cache path.
        /// </summary>
        public RawStatus(JToken status, StatusPicSize picsize, string cachePath, bool isManual)
        {
            try { 
            this.ManualDownloadImage = isManual;
            _downloadImageSize = picsize;
            _cachePath = cachePath;
            if (status["deleted"] != null && status["deleted"].ToString() == "1")
            {
                this.text = status["text"].ToString();
                this.id = status["id"].ToString();
                setDefaultValue();
                return;
            }
            this.id = status["id"].ToString();
            this.favorited = status["favorited"].ToObject<Boolean>();
            this.truncated = status["truncated"].ToString();
            this.in_reply_to_status_id = status["in_reply_to_status_id"].ToString();
            this.in_reply_to_user_id = status["in_reply_to_user_id"].ToString();
            this.in_reply_to_screen_name = status["in_reply_to_screen_name"].ToString();

            if (status["geo"].ToString() != string.Empty)
            {
                this.geo = new Location(status["geo"]);
            }
            this.mid = status["mid"].ToString();
            this.user = new RawUser(status["user"]);
            this.created_at = status["created_at"].ToString();
            this.text = status["text"].ToString();
            this.source = status["source"].ToString();
            this.reposts_count = status["reposts_count"].ToString();
            this.comments_count = status["comments_count"].ToString();
            this.bmiddle_pic = status["bmiddle_pic"] == null ? string.Empty : status["bmiddle_pic"].ToString();
            this.original_pic = status["original_pic"] == null ? string.Empty : status["original_pic"].ToString();
            this.annotations = status["annotations"] == null ? string.Empty : status["annotations"].ToString();
            this.thumbnail_pic = status["thumbnail_pic"] == null ? string.Empty : status["thumbnail_pic"].ToString();
            // Must follow the three picture assignments, since setImageUrl reads them to pick the
            // URL for _downloadImageSize.
            setImageUrl();
            this.retweeted_status = CreateRawStatusWithManualDownloadImage(status["retweeted_status"], _downloadImageSize, _cachePath); 
             }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// True when this status has a thumbnail URL or the shown retweet has one;
        /// HasRetweetStatusUI is Visible only while retweeted_status is non-null, so the retweet
        /// exists when its field is read.
        /// </summary>
        public bool HasImage()
        {
            if ((_thumbnail_pic != string.Empty && _thumbnail_pic.Length > 0) || (this.HasRetweetStatusUI == Visibility.Visible &&  this.retweeted_status._thumbnail_pic != string.Empty && this.retweeted_status._thumbnail_pic.Length > 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
               PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        /// <summary>
        /// Gives every field except text and id an empty value for a deleted status. Because it
        /// goes through the setters, display fields empty too: an empty reposts_count makes
        /// ResportsCommentsUI empty, and the later comments_count leaves it empty.
        /// </summary>
        private void setDefaultValue()
        {
            this.favorited = false;
            this.truncated = string.Empty;
            this.in_reply_to_status_id = string.Empty;
            this.in_reply_to_user_id = string.Empty;
            this.in_reply_to_screen_name = string.Empty;
            this.geo = null;
            this.mid = string.Empty;
            // A placeholder user from RawUser.CreateDeletedUser stands in for the author.
            this.user = RawUser.CreateDeletedUser();
            this.created_at = string.Empty;
            this.source = string.Empty;

            this.reposts_count = string.Empty;
            this.comments_count = string.Empty;
            this.bmiddle_pic = string.Empty;
            this.original_pic = string.Empty;
            this.annotations = string.Empty;
            this.thumbnail_pic = string.Empty;
            // Assigned last so the tip check sees the cleared thumbnail and HasPicVisibility ends
            // Collapsed.
            this.retweeted_status = null;
        }
        #region Properties

        /// <summary>
        /// When true, PicOption shows only the default picture and fetches nothing; the picture is
        /// left to the DownloadImageAPI set up by setImageUrl.
        /// </summary>
        public bool ManualDownloadImage { get; private set; }
        public dratania.APIs.DownLoadImageAPI DownloadImageAPI { get; private set; }
        public DownLoadImageSimpleAPI SimpleDownLoadImage { get; private set; }

        #endregion

        /// <summary>
        /// Picks the URL that matches _downloadImageSize, so the middle size takes bmiddle_pic; if
        /// no size matches, the URL stays empty. The DownLoadImageAPI is only created here, not
        /// started, and its completion goes to DownloadImageCompleted.
        /// </summary>
        private void setImageUrl()
        {
            string imageUrl = string.Empty;
            if (_downloadImageSize == StatusPicSize.thumbnail && this.thumbnail_pic != null)
            {
                imageUrl = this.thumbnail_pic;
            }
            if (_downloadImageSize == StatusPicSize.middle && this.bmiddle_pic != null)
            {
                imageUrl = this.bmiddle_pic;
            }
            if (_downloadImageSize == StatusPicSize.original && this.original_pic != null)
            {
                imageUrl = this.original_pic;
            }
            this.DownloadImageAPI = new dratania.APIs.DownLoadImageAPI(null, DownloadImageCompleted, imageUrl, "\\Cache\\StatusImage");
        }

        /// <summary>
        /// Runs when DownloadImageAPI finishes. Bitmap work is sent to the dispatcher because
        /// ThumbnailPicUI is bound to the UI, and the queued delegates read DownloadImageAPI.Url
        /// when they run.
        /// </summary>
        private void DownloadImageCompleted(HttpWorkerResponse response)
        {
            // A None state is treated as the image already being on disk, so it is read from the
            // cache by the downloaded picture's name.
            if (DownloadImageAPI.Error.StateCode == APIError.StateAPI.None)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    string imageName = createImageName(DownloadImageAPI.Url);
                    this.ThumbnailPicUI = FileHelper.ReadImage(_cachePath, imageName);
                    if (this.ThumbnailPicUI != null)
                    {
                        this.ThumbnailPicUI.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                    }
                });
            }
            else if (response.ResponseStatus == ResponseStatus.Completed && DownloadImageAPI.Error.StateCode == APIError.StateAPI.Completed)
            {
                // A finished download is saved to the cache under the flattened URL name and then
                // decoded; if the bytes give no bitmap, the default picture is shown instead.
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    FileHelper.SaveImage(_cachePath, createImageName(DownloadImageAPI.Url), response.RawBytes);
                    this.ThumbnailPicUI = ImageCache.BytesToBitmapImage(response.RawBytes, response.UrlSource);
                    if (this.ThumbnailPicUI != null)
                    {
                        this.ThumbnailPicUI.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                        return;
                    }
                    load_defaultPic();
                });
            }
            // Resets the API's state once the result is handled; the dispatched work above may
            // still run after this call.
            DownloadImageAPI.RestState();
        }

        /// <summary>
        /// Handles the non-gif download started by LoadThumbnailPic. The save and the delay of 0 to
        /// 999 ms run on the thread that delivers the callback, and only the bitmap assignment goes
        /// to the dispatcher. On failure nothing changes, so the default picture set by PicOption
        /// stays.
        /// </summary>
        private void OnThumbnailDownLoaded(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && SimpleDownLoadImage.Error.StateCode == APIError.StateAPI.Completed)
            {
                FileHelper.SaveImage(_cachePath, createImageName(this.thumbnail_pic), response.RawBytes);
                Thread.Sleep(random.Next(1000));
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    BitmapImage newImage = ImageCache.BytesToBitmapImage(response.RawBytes, response.UrlSource);
                    // A bitmap that fails to decode is ignored, leaving the current picture in
                    // place.
                    if (newImage != null)
                    {
                        this.ThumbnailPicUI = newImage;
                    }
                });
            }
        }

        #region common status

        public string id { get; set; }
        public Boolean favorited { get; set; }
        public string truncated { get; set; }
        public string in_reply_to_status_id { get; set; }
        public string in_reply_to_user_id { get; set; }
        public string in_reply_to_screen_name { get; set; }

        public Location geo { get; set; }
        public string mid { get; set; }
        public string bmiddle_pic { get; set; }
        public string original_pic { get; set; }
        public RawUser user { get; set; }
        public string annotations { get; set; }

        public int theme_topelement { get; set; }
        public int theme_midelement { get; set; }
        public int theme_bottomelement { get; set; }
        public int theme_bootomline { get; set; }
        #endregion
        #region different status
        private string _createdAt;
        /// <summary>
        /// Setting the raw time also rebuilds CreatedAtUI, which expects the feed's time text or an
        /// empty string.
        /// </summary>
        public string created_at
        {
            get { return _createdAt; }
            set
            {
                _createdAt = value;
                this.CreatedAtUI = GetCreateAtUI(_createdAt);
            }
        }

        private string _text;
        /// <summary>
        /// TextUI depends on user at the moment text is set; assigning user later does not rebuild
        /// it.
        /// </summary>
        public string text
        {
            get { return _text; }
            set
            {
                this._text = value;
                if (user != null)
                {
                    this.TextUI = "@" + user.name + ":" + _text;
                }
                else
                {
                    this.TextUI = _text;
                }
            }
        }

        private string _source;
        public string source
        {
            get { return _source; }
            set
            {
                _source = value;
                this.SourceUI = GetSourceUI(_source);
            }
        }

        /// <summary>
        /// Both count setters rebuild ResportsCommentsUI unless it is already empty; once an empty
        /// count has made it empty, later count changes no longer refresh it.
        /// </summary>
        private string _reposts_count;
        public string reposts_count
        {
            get { return _reposts_count; }
            set
            {
                _reposts_count = value;
                this.NotifyPropertyChanged("reposts_count");
                if (ResportsCommentsUI!= string.Empty)
                {
                    ResportsCommentsUI = GetResportsCommentsUI();
                }
            }
        }

        private string _comments_count;
        public string comments_count
        {
            get { return _comments_count; }
            set
            {
                _comments_count = value;
                this.NotifyPropertyChanged("comments_count");
                if (ResportsCommentsUI != string.Empty)
                {
                    ResportsCommentsUI = GetResportsCommentsUI();
                }
            }
        }

        /// <summary>
        /// Assigning a URL recomputes HasPicUI and IsGif, then calls PicOption, which may start
        /// loading the picture.
        /// </summary>
        private string _thumbnail_pic;
        public string thumbnail_pic
        {
            get { return _thumbnail_pic; }
            set
            {
                this._thumbnail_pic = value;
                this.HasPicUI = GetHasPic(_thumbnail_pic);
                PicOption(_thumbnail_pic);
            }
        }

        private RawStatus _retweeted_status;
        /// <summary>
        /// The setter keeps HasRetweetStatusUI in step with whether the value is null, and
        /// refreshes HasPicVisibility from this status's thumbnail and the retweet's.
        /// </summary>
        public RawStatus retweeted_status
        {
            get { return _retweeted_status; }
            set 
            { 
                _retweeted_status = value;
                this.HasRetweetStatusUI = GetHasRetweetStatus(_retweeted_status);
                getTipPic(this, _retweeted_status);
            }
        }

        private string _cachePath;
        /// <summary>
        /// Read-only; fixed by the constructor.
        /// </summary>
        public string CachePath
        {
            get { return _cachePath; }
        }
        #endregion
        #region 参与界面状态
        private string _createdAtUI;
        public string CreatedAtUI
        {
            get { return _createdAtUI; }
            set { _createdAtUI = value; NotifyPropertyChanged("CreatedAtUI"); }
        }

        private string _fromUI;
        public string FromUI
        {
            get { return _fromUI; }
            set { _fromUI = value; NotifyPropertyChanged("FromUI"); }
        }

        private string _textUI;
        public string TextUI
        {
            get { return _textUI; }
            set { _textUI = value; NotifyPropertyChanged("TextUI"); }
        }


        /// <summary>
        /// Each assignment in this class goes through the dispatcher, since the bitmap is bound to
        /// the UI.
        /// </summary>
        private BitmapImage _thumbnailPicUI;
        public BitmapImage ThumbnailPicUI
        {
            get { return _thumbnailPicUI; }
            set { _thumbnailPicUI = value; NotifyPropertyChanged("ThumbnailPicUI"); }
        }

        private string _sourceUI;
        public string SourceUI
        {
            get { return _sourceUI; }
            set { _sourceUI = value; NotifyPropertyChanged("SourceUI"); }
        }

        private string _resportsCommentsUI;
        public string ResportsCommentsUI
        {
            get { return _resportsCommentsUI; }
            set { _resportsCommentsUI = value; NotifyPropertyChanged("ResportsCommentsUI"); }
        }

        /// <summary>
        /// Visible exactly when retweeted_status is non-null; HasImage, ClosePic and OpenPic use it
        /// as that null check.
        /// </summary>
        private Visibility _hasRetweetStatusUI;
        public Visibility HasRetweetStatusUI
        {
            get { return _hasRetweetStatusUI; }
            set { _hasRetweetStatusUI = value; NotifyPropertyChanged("HasRetweetStatusUI"); }
        }

        private Visibility _hasPicUI;
        public Visibility HasPicUI
        {
            get { return _hasPicUI; }
            set { _hasPicUI = value; NotifyPropertyChanged("HasPicUI"); }
        }

        /// <summary>
        /// HasPicUI shows the picture itself, while this shows a tip that a picture exists even
        /// though the theme hides pictures.
        /// </summary>
        private Visibility _hasPicVisibility;
        public Visibility HasPicVisibility
        {
            get { return _hasPicVisibility; }
            set { _hasPicVisibility = value; NotifyPropertyChanged("HasPicVisibility"); }
        }

        private Visibility _isGif;
        public Visibility IsGif
        {
            get { return _isGif; }
            set { _isGif = value; NotifyPropertyChanged("IsGif"); }
        }
        #endregion
        #region 设定参与界面的状态
        /// <summary>
        /// Turns the feed time into a short label. The text must match the exact pattern of
        /// weekday, month name, day, time, offset and four-digit year; otherwise ParseExact throws,
        /// and the constructor's catch absorbs it. The zzz offset makes the parsed value local
        /// time, so it compares directly with DateTime.Now.
        /// </summary>
        private string GetCreateAtUI(string date)
        {
            if (date == string.Empty)
            {
                return string.Empty;
            }
            string result = string.Empty;
            DateTime now = DateTime.Now;
            CultureInfo provider = CultureInfo.InvariantCulture;
            string format = "ddd MMM dd HH:mm:ss zzz yyyy";
            DateTime parseTime = DateTime.ParseExact(date, format, provider);
            // Within the same date and hour, a minute gap under 30 gives minutes ago: 10:05
            // against 10:20 gives "15分钟前", and a gap of zero gives "1分钟前".
            if (now.Date == parseTime.Date && now.Hour == parseTime.Hour && now.Minute - parseTime.Minute < 30)
            {
                if (now.Minute - parseTime.Minute <= 0)
                {
                    result = "1分钟前";
                }
                else
                {
                    result = (now.Minute - parseTime.Minute).ToString() + "分钟前";
                }

            }
            else if (now.Date == parseTime.Date)
            {
                // Same date but further back shows the hour and a two-digit minute, so 14:07 gives
                // "今天14:07".
                result = "今天" + parseTime.Hour.ToString() + ":" + string.Format("{0:D2}", parseTime.Minute);
            }
            else
            {
                // Any other date shows the last two digits of the year, then month and day without
                // padding, joined by dashes.
                result = parseTime.Year.ToString().Substring(2, 2) + "-" + parseTime.Month.ToString() + "-" + parseTime.Day.ToString();
            }

            return result;
        }

        /// <summary>
        /// Keeps the text between the first '&gt;' and the last '&lt;', so
        /// "&lt;a&gt;Phone&lt;/a&gt;" gives "Phone"; text with no tags gives start 0 and end -1 and
        /// is kept whole. It also sets FromUI to "来自 " plus the result.
        /// </summary>
        private string GetSourceUI(string data)
        {
            if (data == string.Empty)
            {
                return string.Empty;
            }
            string value = data;
            int start = value.IndexOf('>') + 1;
            int end = value.LastIndexOf('<');
            if (end >= start)
                value = value.Substring(start, end - start);
            this.FromUI = "来自 " + value;
            return value;
        }

        /// <summary>
        /// Returns both counts with their labels, or an empty string when either count is empty; a
        /// null count passes the check and appears as nothing.
        /// </summary>
        private string GetResportsCommentsUI()
        {
            if (this.reposts_count != string.Empty && this.comments_count != string.Empty)
            {
                return "转发:" + this.reposts_count + " | 评论:" + this.comments_count;
            }
            return "";
        }

        /// <summary>
        /// Collapsed when the URL is empty or the theme hides pictures, otherwise Visible. It also
        /// sets IsGif, which is Visible only for a URL containing ".gif".
        /// </summary>
        private Visibility GetHasPic(string data)
        {

            if (data == string.Empty || data == null || data.Equals("") || !App.MyTheme.ShowPic)
            {
                this.IsGif = Visibility.Collapsed;
                return Visibility.Collapsed;
            }
            if (data.Contains(".gif"))
            {
                this.IsGif = Visibility.Visible;
            }
            else
            {
                this.IsGif = Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        /// <summary>
        /// Same gif test as GetHasPic, without setting IsGif.
        /// </summary>
        private Visibility isGifSource(string data)
        {

            if ((data != null) && data != string.Empty && data.Contains(".gif"))
            {
                return Visibility.Visible;
            }
            else
            {

                return Visibility.Collapsed;
            }
        }

        private Visibility GetHasRetweetStatus(RawStatus data)
        {
            if (data == null)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
        #endregion

        #region 是否展示图片的相关操作
        /// <summary>
        /// Loads only when HasPicUI is Visible and the theme shows pictures, and shows the default
        /// picture first. A gif URL goes through DownLoadImageAPI into _cachePath and
        /// DownloadImageCompleted; any other URL goes through LoadThumbnailPic on the thread pool.
        /// In manual mode only the default picture is set. An exception is shown in a message box
        /// on the UI thread.
        /// </summary>
        public void PicOption(string data)
        {
            try
            {
                if ((this.HasPicUI == Visibility.Visible) && App.MyTheme.ShowPic)
                {
                    load_defaultPic();
                    if (IsGif == Visibility.Visible && !ManualDownloadImage)
                    {
                        this.DownloadImageAPI = new dratania.APIs.DownLoadImageAPI(null, DownloadImageCompleted, this.thumbnail_pic, _cachePath);
                        DownloadImageAPI.Working_default();
                    }
                    //下载并显示非gif图片
                    else if (!ManualDownloadImage)
                    {
                        ThreadPool.QueueUserWorkItem(LoadThumbnailPic);
                    }
                }
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    MessageBox.Show(ex.Message);                    
                });
            }
        }

        private string createImageName(string raw)
        {
            string imageName = raw.Replace("http://", "");
            imageName = imageName.Replace("/", "");
            return imageName;
        }

        /// <summary>
        /// Dispatched so it can be called from any thread, including from inside another dispatched
        /// delegate.
        /// </summary>
        private void load_defaultPic()
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                this.ThumbnailPicUI = App.MyTheme.PicComDefault;
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread; it reads from the cache when a file exists and otherwise
        /// starts a download whose result is saved by OnThumbnailDownLoaded.
        /// </summary>
        public void LoadThumbnailPic(Object ob)
        {

            string imageName = createImageName(this.thumbnail_pic);
            // A cached file is read on the dispatcher after a random delay of 0 to 999 ms, and the
            // method then returns without downloading.
            if (FileHelper.FileExist(_cachePath, imageName))
            {
                Thread.Sleep(random.Next(1000));
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    BitmapImage newImage = FileHelper.ReadImage(_cachePath, imageName);
                    if (newImage != null)
                    {
                        this.ThumbnailPicUI = newImage;
                    }

                }); return;
            }
            // Kept in a property so OnThumbnailDownLoaded can read its error state.
            SimpleDownLoadImage = new DownLoadImageSimpleAPI(OnThumbnailDownLoaded, this.thumbnail_pic);
            SimpleDownLoadImage.Working_default();
        }

        #endregion
        /// <summary>
        /// Hides this status's picture and its retweet's. HasPicVisibility then shows the tip only
        /// when the theme hides pictures and either thumbnail exists, so with pictures enabled the
        /// tip stays Collapsed.
        /// </summary>
        public void ClosePic()
        {

            this.HasPicUI = Visibility.Collapsed;
            getTipPic(this, this.retweeted_status);
            if (this.HasRetweetStatusUI == Visibility.Visible)
            {
                this.retweeted_status.ClosePic();
            }
        }

        private void getTipPic(RawStatus thisStatus, RawStatus retweetedStatus)
        {
            if (!App.MyTheme.ShowPic && hasPic(thisStatus, retweetedStatus))
            {
                HasPicVisibility = Visibility.Visible;
            }
            else
            {
                HasPicVisibility = Visibility.Collapsed;
            }
        }

        private bool hasPic(RawStatus thisStatus, RawStatus retweetedStatus)
        {
            if ((thisStatus._thumbnail_pic != null && thisStatus._thumbnail_pic != string.Empty)
                || (retweetedStatus != null && retweetedStatus._thumbnail_pic != null && retweetedStatus._thumbnail_pic != string.Empty))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the picture again from _thumbnail_pic, setting HasPicUI and IsGif without the
        /// theme check that GetHasPic makes, and hides the tip. PicOption still loads only when the
        /// theme shows pictures, and the retweet is opened the same way.
        /// </summary>
        public void OpenPic()
        {
            if (_thumbnail_pic == string.Empty || _thumbnail_pic == null || _thumbnail_pic.Equals(""))
            {
                this.HasPicUI = Visibility.Collapsed;
                IsGif = Visibility.Collapsed;
            }
            else
            {
                if (_thumbnail_pic.Contains(".gif"))
                {
                    IsGif = Visibility.Visible;
                }
                else
                {
                    IsGif = Visibility.Collapsed;
                }
                this.HasPicUI = Visibility.Visible;
            }
            this.HasPicVisibility = Visibility.Collapsed;
            this.PicOption(this._thumbnail_pic);
            if (this.HasRetweetStatusUI == Visibility.Visible)
            {
                this.retweeted_status.OpenPic();
            }
        }

        public RawUser GetUser()
        {
            return this.user;
        }

        /// <summary>
        /// Explicit interface member; object.GetType returns the runtime type, so a subclass
        /// reports its own type here.
        /// </summary>
        Type IGetStatus.GetType()
        {
            return base.GetType();
        }

        public RawStatus GetStatus()
        {
            return this;
        }

        /// <summary>
        /// Unlike the interface GetType above, this returns RawStatus itself even for a subclass.
        /// </summary>
        public Type GetTyep()
        {
            return typeof(RawStatus);
        }

    }

}
