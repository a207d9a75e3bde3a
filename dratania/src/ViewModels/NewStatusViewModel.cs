/*
 * View model for the compose screen. It keeps the status text, an optional chosen photo, a
 * one-shot GPS position with nearby places, and two emoticon lists loaded from bundled JSON. Send
 * takes one of three routes. Feedback goes to a feedback service through the main view model. A
 * normal post is built as text-only or photo upload and stored on App.ViewModel.SendStatus. When
 * RawTokenFromTile is non-empty, the request is started here and its result is handled by this
 * class's OnSendStatus. On failure that handler saves a draft, and it reports the outcome through
 * the static OnStatusSent event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Device.Location;
using dratania.APIs;
using Microsoft.Phone.Tasks;
using dratania.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Microsoft.Phone.Info;
using System.IO;

namespace dratania.ViewModels
{
    public class NewStatusViewModel : INotifyPropertyChanged
    {
        #region 微博与系统接口
        public delegate void OnSendedStatus(string msg);
        /// <summary>
        /// Static, so every NewStatusViewModel instance raises the same subscriber list;
        /// subscribers stay attached until they remove themselves.
        /// </summary>
        static OnSendedStatus sendedStatusHandler;
        /// <summary>
        /// Passed unchanged to ImageCache.BitmapImageToBytes_WidthHeight along with the photo's
        /// original byte length.
        /// </summary>
        private const int PicQuality = 512000;
        /// <summary>
        /// Longest-side limits chosen by the per-user "ImageQuality" setting in
        /// PrepareSendApiWithPic: "h" uses 1440, "l" uses 480, any other value or none uses 640.
        /// </summary>
        private const int MAX_LENGTH_BY_HIGHQUALITY = 1440;
        private const int MAX_LENGTH_BY_MIDQUALITY= 640;
        private const int MAX_LENGTH_BY_LOWQUALITY = 480;
        /// <summary>
        /// Byte length of the chosen photo's stream, set in TakePictureCompleted and reset to 0
        /// when a cancel leaves no picture.
        /// </summary>
        private long _fullQuality;
        private GeoCoordinateWatcher _watcher;
        public ObservableCollection<LocationByJiePang> Locations { get; private set; }
        /// <summary>
        /// Both coordinates are strings in invariant culture, empty until the first GPS fix, and
        /// are appended to text-only posts only when both are set.
        /// </summary>
        private string _longitude_Location;
        private string _latitude_Location;
        private LocationServiceByJiePang _getLocation;
        private PhotoChooserTask _photoTask;
        private PostFileAPI _sendImageStatus;
        private PostStringAPI _sendTextStatus;
        /// <summary>
        /// The request started directly on the tile-launch path; OnSendStatus reads its Error state
        /// and raw content.
        /// </summary>
        private API _sendStatusFromTile;
        private FeedbackElnonixService _feedback;
        /// <summary>
        /// Empty means "post as the current account through the main view model"; any other value
        /// is an encoded token that is decoded and used directly.
        /// </summary>
        public string RawTokenFromTile { get; set; }
        #endregion
        public List<Emotion> ImgEmotions { get; private set; }
        public List<Emotion> StrEmotions { get; private set; }
        public static event OnSendedStatus OnStatusSent
        {
            add { sendedStatusHandler += value; }
            remove { sendedStatusHandler -= value; }
        }
        public bool ChoosedPic { get; set; }
        #region 属性定义
        private string _tbContent;
        public string TB_Content
        {
            get { return _tbContent; }
            set
            {
                _tbContent = value;
                NotifyPropertyChanged("TB_Content");
            }
        }
        private BitmapImage _cameraButtonImage;
        public BitmapImage CameraButtonImage
        {
            get { return _cameraButtonImage; }
            set
            {
                _cameraButtonImage = value;
                NotifyPropertyChanged("CameraButtonImage");
            }
        }
        private string _promptImage;
        public string PromptImage
        {
            get { return _promptImage; }
            set
            {
                _promptImage = value;
                NotifyPropertyChanged("PromptImage");
            }
        }
        private string _promptText;
        /// <summary>
        /// 提示文字
        /// </summary>
        public string PromptText
        {
            get { return _promptText; }
            set
            {
                _promptText = value;
                NotifyPropertyChanged("PromptText");
            }
        }

        #region 可见性与进度定义
        private Visibility _locationListVisibility;
        public Visibility LocationListVisibility
        {
            get { return _locationListVisibility; }
            set
            {
                _locationListVisibility = value;
                NotifyPropertyChanged("LocationListVisibility");
            }
        }
        private Visibility _progressBarVisibility;
        public Visibility ProgressBarVisibility
        {
            get { return _progressBarVisibility; }
            set
            {
                _progressBarVisibility = value;
                NotifyPropertyChanged("ProgressBarVisibility");
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public NewStatusViewModel()
        {
            RawTokenFromTile = string.Empty;
            Locations = new ObservableCollection<LocationByJiePang>();
            LocationListVisibility = Visibility.Collapsed;
            ProgressBarVisibility = Visibility.Collapsed;
            _photoTask = new PhotoChooserTask();
            _photoTask.ShowCamera = true;
            _photoTask.Completed += TakePictureCompleted;
            // The default camera icon is taken from the current theme's folder; deletePic restores
            // the same image.
            CameraButtonImage = new BitmapImage(new Uri("\\Theme\\" + App.MyTheme.Name + "\\compose_toolbar_1.png", UriKind.Relative));
            InitEmotion();
        }
        public void Dispose()
        {
        }
        /// <summary>
        /// 从草稿箱读取数据
        /// </summary>
        /// <param name="draft">草稿</param>
        public void InitDataFromDraft(Draft draft)
        {
            // Only the picture is restored from a draft with a file name; the draft's text is not
            // applied here.
            if (draft.FileName != null&&draft.FileName.Length>0)
            {
                CameraButtonImage = FileHelper.ReadImage("\\Cache\\Draft", draft.FileName);
                ChoosedPic = true;
            }
        }
        /// <summary>
        /// takepicture
        /// </summary>
        public void TakePictrue()
        {
            _photoTask.Show();
        }
        /// <summary>
        /// 删除图片
        /// </summary>
        public void deletePic()
        {
            // The old image's source is cleared before a new default image replaces it.
            CameraButtonImage.UriSource = null;
            CameraButtonImage = new BitmapImage(new Uri("\\Theme\\" + App.MyTheme.Name + "\\compose_toolbar_1.png", UriKind.Relative));
            ChoosedPic = false;
        }
        private void PrepareSendApiWithPic(string content)
        {
            string rawToken = string.Empty;
            List<Models.NetWorker.HttpParameter> postParams = new List<Models.NetWorker.HttpParameter>();
            // The tile token, when present, takes priority over the signed-in account's token.
            if (RawTokenFromTile.Length == 0)
                rawToken = App.Accounts.CurrentUser.Token;
            else
                rawToken = RawTokenFromTile;
            // Removing the last character strips the "=", so "access_token=" with length 13
            // becomes "access_token" and "status=" becomes "status" as multipart field names.
            postParams.Add(new Models.NetWorker.HttpParameter() { Name = "access_token=".Remove("access_token=".Length - 1), Value = Account.Decode(rawToken) });
            postParams.Add(new Models.NetWorker.HttpParameter() { Name = "status=".Remove("status=".Length - 1), Value = content });
            postParams.TrimExcess();
            // Quality is looked up under the signed-in user's Uid even when posting with a tile
            // token.
            string quality = FileHelper.LoadSetting("ImageQuality" + App.Accounts.CurrentUser.Uid) as string;
            int maxLength = MAX_LENGTH_BY_MIDQUALITY;
            if (quality == "h") maxLength = MAX_LENGTH_BY_HIGHQUALITY;
            if (quality == "l") maxLength = MAX_LENGTH_BY_LOWQUALITY;
            if (RawTokenFromTile.Length == 0)
            {
                // The photo is encoded to bytes now, from the current CameraButtonImage; the
                // request is not started here but stored on App.ViewModel.SendStatus with the main
                // view model's progress bar and callback.
                _sendImageStatus = new PostFileAPI(App.ViewModel.ProgressBar, new Action<Models.NetWorker.HttpWorkerResponse>(App.ViewModel.OnSendStatus), "https://api.weibo.com/2/statuses/upload.json", Models.ImageCache.BitmapImageToBytes_WidthHeight(CameraButtonImage, _fullQuality, PicQuality, maxLength), "pic", postParams);
                App.ViewModel.SendStatus = _sendImageStatus;
                
            }

            else//从tile启动
            {
                // On the tile path there is no shared progress bar, so this view model's own
                // ProgressBarVisibility is shown and the upload is started at once.
                _sendImageStatus = new PostFileAPI(null, new Action<Models.NetWorker.HttpWorkerResponse>(OnSendStatus), "https://api.weibo.com/2/statuses/upload.json", Models.ImageCache.BitmapImageToBytes_WidthHeight(CameraButtonImage, _fullQuality, PicQuality, maxLength), "pic", postParams);
                ProgressBarVisibility = Visibility.Visible;
                _sendStatusFromTile = _sendImageStatus;
                _sendStatusFromTile.Working_default();
            }
        }

        private void PrepareSendApiOnlyText(string content)
        {
            string postStr = string.Empty;
            if (RawTokenFromTile.Length == 0)
            {
                _sendTextStatus = new PostStringAPI(App.ViewModel.ProgressBar, new Action<Models.NetWorker.HttpWorkerResponse>(App.ViewModel.OnSendStatus), "https://api.weibo.com/2/statuses/update.json");
                postStr = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&status=" + Extension.UrlEncode(content);
            }
            else
            {
                _sendTextStatus = new PostStringAPI(null, new Action<Models.NetWorker.HttpWorkerResponse>(OnSendStatus), "https://api.weibo.com/2/statuses/update.json");
                postStr = "access_token=" + Account.Decode(RawTokenFromTile) + "&status=" + Extension.UrlEncode(content);
            }
            // Coordinates are added only when geoWatcher_PositionChanged has set both; otherwise
            // the post carries no location.
            if (_longitude_Location != null && _latitude_Location != null && _longitude_Location != string.Empty && _latitude_Location != string.Empty)
            {
                postStr += "&long=" + _longitude_Location + "&lat=" + _latitude_Location;
            }
            _sendTextStatus.PostData = postStr;
            // As with the photo path, a normal post is only handed to the main view model, while a
            // tile post is started immediately.
            if (RawTokenFromTile.Length == 0)
                App.ViewModel.SendStatus = _sendTextStatus;
            else
            {
                ProgressBarVisibility = Visibility.Visible;
                _sendStatusFromTile = _sendTextStatus;
                _sendStatusFromTile.Working_default();
            }

        }
        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="isFeedback">是否是反馈</param>
        public void Send(string content, bool isFeedback)
        {
            if (!isFeedback)
            {
                if (ChoosedPic)
                {
                    PrepareSendApiWithPic(content);
                }
                else
                {
                    PrepareSendApiOnlyText(content);
                }
            }
            else//反馈界面
            {
                //反馈内容为空
                if (content == null||content==string.Empty)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show("请填写反馈意见。", "提示", MessageBoxButton.OK);
                    });
                    return;
                }
                // Device name and OS version go into the description; for content "hi" the
                // unencoded desc reads "<user name>:hi (<device>|<OS version>)".
                string DeviceName = DeviceExtendedProperties.GetValue("DeviceName").ToString();
                string OSVersion = Environment.OSVersion.Version.ToString();
                _feedback = new FeedbackElnonixService(App.ViewModel.ProgressBar, new Action<Models.NetWorker.HttpWorkerResponse>(App.ViewModel.OnFeedbackCompleted), "http://feedback.example/v1/feedback");
                string postData = "client_user_id=" + Account.Decode(App.Accounts.CurrentUser.Uid) + "&desc=" + Extension.UrlEncode(App.Accounts.CurrentUser.GetUserName() + ":" + content + " (" + DeviceName + "|" + OSVersion + ")") + "&weicoversion=9&subversion=100";
                _feedback.PostData = postData;
                // Like normal posts, feedback is handed to the main view model rather than started
                // here.
                App.ViewModel.Feedback = _feedback;
            }

        }
        public void LocationService()
        {
            // A new high-accuracy watcher is made per call, and it reports only after a move of at
            // least 20 metres.
            _watcher = new System.Device.Location.GeoCoordinateWatcher(GeoPositionAccuracy.High);
            _watcher.MovementThreshold = 20;
            _watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(geoWatcher_PositionChanged);
            _watcher.Start();
        }
        void geoWatcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // Invariant culture keeps "." as the decimal separator whatever the phone's locale, so
            // the numbers are valid in the query string.
            _longitude_Location = e.Position.Location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _latitude_Location = e.Position.Location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _getLocation = new LocationServiceByJiePang(null, new Action<Models.NetWorker.HttpWorkerResponse>(OnGetLocationCompleted), "http://api.jiepang.com/v1/locations/search", _longitude_Location, _latitude_Location);
            _getLocation.Working_default();
            // Stopping after the first fix makes the lookup one-shot; calling LocationService
            // again starts a new watcher.
            _watcher.Stop();
        }
        void TakePictureCompleted(object sender, PhotoResult result)
        {
            // Only a successful pick replaces the image; it records the stream length and, if the
            // text box is empty, fills in a default caption.
            if (result != null && result.TaskResult == TaskResult.OK)
            {
                CameraButtonImage = new BitmapImage();
                CameraButtonImage.SetSource(result.ChosenPhoto);
                _fullQuality = result.ChosenPhoto.Length;
                if (TB_Content == null||TB_Content.Length==0)
                {
                    TB_Content = "分享图片";
                }
                ChoosedPic = true;
            }
            else if (!ChoosedPic)
            {
                // Cancelling the chooser keeps a picture chosen before, which the button still
                // shows.
                ChoosedPic = false;
                // With no earlier picture, the recorded size goes back to 0.
                _fullQuality = 0;
            }
        }
        private void OnGetLocationCompleted(dratania.Models.NetWorker.HttpWorkerResponse response)
        {
            // The list is shown on the UI thread even when the lookup failed, so the user sees an
            // empty list rather than nothing.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                LocationListVisibility = Visibility.Visible;
            });
            if (response.ResponseStatus == Models.NetWorker.ResponseStatus.Completed)
            {
                // Results are added only while the list is empty, so a later response cannot
                // duplicate places; the progress bar is collapsed only in this branch.
                if (Locations.Count == 0)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        foreach (JToken location in response.RawAsJarray)
                        {
                            Locations.Add(new LocationByJiePang(location));
                        }
                        ProgressBarVisibility = Visibility.Collapsed;
                    });
                }
            }
            // The request state is reset after every response, whether or not it succeeded.
            _getLocation.RestState();
        }
        /// <summary>
        /// In the shown code this handler is passed only on the tile-launch paths, where
        /// _sendStatusFromTile holds the request that just finished.
        /// </summary>
        public void OnSendStatus(dratania.Models.NetWorker.HttpWorkerResponse response)
        {
            Deployment.Current

                .Dispatcher.BeginInvoke(() =>
                {
                    ProgressBarVisibility = Visibility.Collapsed;
                });
            // Success needs both a completed HTTP exchange and a completed API state; anything
            // else saves a draft.
            if (response.ResponseStatus == Models.NetWorker.ResponseStatus.Completed && _sendStatusFromTile.Error.StateCode == APIError.StateAPI.Completed)
            {
                sendedStatusHandler(LanguageResource.send_success_title);
            }
            else
            {
                string rawSaveStr = string.Empty;
                // Text posts are stored URL-encoded in the body, so their raw text is decoded
                // before drafting; photo posts keep text as-is plus the file bytes.
                if (_sendStatusFromTile is PostStringAPI)
                {
                    rawSaveStr = (_sendStatusFromTile as PostStringAPI).GetWeiboRawTextContent();
                    Draft draft = new Draft(rawSaveStr.UrlDecode(), null);
                    Draft.Save(draft);
                }
                else if (_sendStatusFromTile is APIs.PostFileAPI)
                {
                    rawSaveStr = (_sendStatusFromTile as PostFileAPI).GetWeiboRawTextContent();
                    Draft draft = new Draft(rawSaveStr, (_sendStatusFromTile as PostFileAPI).GetWeiboFileData());
                    Draft.Save(draft);
                }
                string content = _sendStatusFromTile.Error.error;
                // An empty or null API error message is replaced with a generic message saying the
                // content was saved to drafts.
                if (_sendStatusFromTile.Error.error == null||_sendStatusFromTile.Error.error==string.Empty)
                {
                    content = "  发送失败,已经将内容保存到草稿箱。";
                }
                sendedStatusHandler(content);
            }
        }

        /// <summary>
        /// Loads the image and text emoticon lists from two bundled JSON resources and sorts each
        /// by its Postion value.
        /// </summary>
        private void InitEmotion()
        {
            using (StreamReader imgEmotion_sr = new StreamReader(System.Windows.Application.GetResourceStream(new Uri("emotion.txt", UriKind.Relative)).Stream))
            {
                string content = imgEmotion_sr.ReadToEnd();
                ImgEmotions = JsonConvert.DeserializeObject<List<Emotion>>(content);
                ImgEmotions.Sort(sortfun);
                imgEmotion_sr.Close();
            }
            using (StreamReader strEmotion_sr = new StreamReader(System.Windows.Application.GetResourceStream(new Uri("stremotion.txt", UriKind.Relative)).Stream))
            {
                string content = strEmotion_sr.ReadToEnd();
                StrEmotions = JsonConvert.DeserializeObject<List<Emotion>>(content);
                StrEmotions.Sort(sortfun);
                strEmotion_sr.Close();
            }
        }
        /// <summary>
        /// Ascending order by Postion, so a lower value appears earlier in the emoticon picker.
        /// </summary>
        int sortfun(Emotion x, Emotion y)
        {
            return x.Postion.CompareTo(y.Postion);
        }
        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // subscriber list.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
