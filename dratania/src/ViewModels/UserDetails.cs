/*
 * Wraps a RawUser for binding. It fills a UIBandingElement with display strings (gender and
 * location, status count, who-follows text) and a larger profile image URL, then loads the avatar
 * into ThumbnailPicUI. The avatar comes from a cached file under _cachePath, named from the user
 * id and the image URL, if one can be read. Otherwise a BitmapImage is downloaded, and once it
 * opens it is shown and, when a cache path was given, saved. Setters raise PropertyChanged so
 * bound views refresh.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media.Imaging;
using dratania.Models;
using System.ComponentModel;

namespace dratania.ViewModels
{
    public class UserDetails:INotifyPropertyChanged
    {
        /// <summary>
        /// Separates the user id from the URL-derived part of a cache file name.
        /// </summary>
        public const char NAME_SEPARATOR = '#';
        private RawUser _userinfo;
        private BitmapImage _thumbnailPicUI;
        /// <summary>
        /// Empty means downloaded avatars are not saved.
        /// </summary>
        private string _cachePath;
        private UIBandingElement _uiElement;
        /// <summary>
        /// Shared by all instances; the first constructor run creates it.
        /// </summary>
        public static BitmapImage UserDefaultPic;

        #region 构造函数
        public UserDetails()
        { }

        public UserDetails(RawUser user,string cachePath)
        {
            if (UserDefaultPic == null)
                UserDefaultPic = new BitmapImage(new Uri("/Images/avatar_default.png", UriKind.Relative));

            _cachePath = cachePath;
            Init(user);
        }
        public UserDetails(RawUser user)
            : this(user, string.Empty)
        { }

        /// <summary>
        /// Builds from JSON. Unlike Init, it sets neither StatusCount nor FollowYou.
        /// </summary>
        public UserDetails(JToken jsondata,string cachePath)
        {
            if (UserDefaultPic == null)
                UserDefaultPic = new BitmapImage(new Uri("/Images/avatar_default.png", UriKind.Relative));
            
            _cachePath = cachePath;

            UserInfo = new RawUser(jsondata);
            UiElement = new UIBandingElement();


            // "m" shows 男, "f" shows 女, anything else 保密, followed by the location.
            UiElement.UserInfoStr = (UserInfo.gender=="m"?"男":UserInfo.gender=="f"?"女":"保密") + " " + UserInfo.location;

            UiElement.ProfileImage = getHRProfileImageUrl(UserInfo.profile_image_url);

            PicOption(UiElement.ProfileImage);
        }

        public UserDetails(JToken jsondata)
            : this(jsondata, string.Empty)
        { }
        #endregion

        public void Init(RawUser user)
        {
            // Copies the given user rather than keeping the caller's RawUser instance.
            UserInfo = new RawUser(user);
            UiElement = new UIBandingElement();
 
            UiElement.UserInfoStr = (UserInfo.gender=="m"?"男":UserInfo.gender=="f"?"女":"保密") + " " + UserInfo.location;
            UiElement.StatusCount = "共" + UserInfo.statuses_count + "条微博";

            UiElement.ProfileImage = getHRProfileImageUrl(UserInfo.profile_image_url);

            PicOption(UiElement.ProfileImage);

            // FollowYou is left unset for an unknown gender.
            switch (UserInfo.gender)
            {
                case "m":
                    UiElement.FollowYou = UserInfo.follow_me ? "他已经关注了你" : "他还没有关注你";
                    break;
                case "f":
                    UiElement.FollowYou = UserInfo.follow_me ? "她已经关注了你" : "她还没有关注你";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Asks for the larger avatar by swapping the size path segment. For example,
        /// ".../50/x.jpg" becomes ".../180/x.jpg". A null URL gives an empty string.
        /// </summary>
        private string getHRProfileImageUrl(string url)
        {
            if (url != null)
                return url.Replace("/50/", "/180/");
            return string.Empty;
        }

        public RawUser UserInfo
        {
            get { return _userinfo; }
            set
            {
                _userinfo = value;
                NotifyPropertyChanged("UserInfo");
            }
        }

        public BitmapImage ThumbnailPicUI
        {
            get
            {
                return _thumbnailPicUI;

            }
            set
            {
                _thumbnailPicUI = value;
                NotifyPropertyChanged("ThumbnailPicUI");
            }
        }

        public UIBandingElement UiElement
        {
            get { return _uiElement; }
            set 
            { 
                _uiElement = value;
                NotifyPropertyChanged("UiElement");
            }
        }

        /// <summary>
        /// The argument is ignored; loading always works from UiElement.ProfileImage.
        /// </summary>
        public void PicOption(string data)
        {
                LoadThumbnailPic();
        }

        private void downLoadCompleted_Image(object sender, RoutedEventArgs e)
        {
            BitmapImage bi = sender as BitmapImage;
            ThumbnailPicUI = bi;
            // Saves under the same name LoadThumbnailPic looks for, so the next load reads the
            // file instead of downloading.
            if(_cachePath != string.Empty)
                FileHelper.SaveImage(_cachePath, createImageName(UiElement.ProfileImage), bi);
            // Detaches itself, so the bitmap reports to this instance only once.
            bi.ImageOpened -= downLoadCompleted_Image;
        }

        private void defaultPicOpened(object sender, RoutedEventArgs e)
        {
            ThumbnailPicUI = UserDefaultPic = (BitmapImage)sender;
        }

        private string createImageName(string raw)
        { 
            var name = raw.Replace("http://", "");
            name = name.Replace("/", "");

            name = UserInfo.id + NAME_SEPARATOR + name + ".jpg";

            return name;
        }

        private void load_defaultPic()
        {
            if (UserDefaultPic == null)
            {
                BitmapImage bi = new BitmapImage(new Uri("/Images/avatar_default.png", UriKind.Relative));
                bi.ImageOpened += defaultPicOpened;
                // CreateOptions None asks for the image without delayed creation; defaultPicOpened
                // then stores it as the shared default.
                bi.CreateOptions = BitmapCreateOptions.None;
            }
            else
                ThumbnailPicUI = UserDefaultPic;
        }

        public void LoadThumbnailPic()
        {
            string imgName = createImageName(UiElement.ProfileImage);
            // If the cached file exists but cannot be read, the avatar is downloaded again and
            // saved over it.
            if (FileHelper.FileExist(_cachePath, imgName))
            {
                ThumbnailPicUI = FileHelper.ReadImage(_cachePath, imgName);
                if (ThumbnailPicUI == null)
                {
                    BitmapImage bi = new BitmapImage(new Uri(UiElement.ProfileImage, UriKind.Absolute));
                    bi.ImageOpened += downLoadCompleted_Image;
                    bi.CreateOptions = BitmapCreateOptions.BackgroundCreation;//加快加载速度
                }
            }
            else
            {
                // Empty and .gif URLs are not downloaded; the theme's default avatar is shown
                // instead.
                if (UiElement.ProfileImage != null && UiElement.ProfileImage != string.Empty
                    && !UiElement.ProfileImage.Contains(".gif"))
                {
                    BitmapImage bi = new BitmapImage(new Uri(UiElement.ProfileImage, UriKind.Absolute));
                    bi.ImageOpened += downLoadCompleted_Image;
                    bi.CreateOptions = BitmapCreateOptions.BackgroundCreation;//加快加载速度
                }
                else
                    ThumbnailPicUI = App.MyTheme.UserImageDefault;
            }
        }

        #region 属性通知

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

    }
}
