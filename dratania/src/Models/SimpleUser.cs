/*
 * Keeps a small view of a user — display name, id, avatar url, verified flag and a PinYin spelling
 * of the name — and loads the avatar into ProfileImageUI. Setting ImgUrl in a constructor posts
 * LoadThumbnailPic to the dispatcher. If the file exists in \Cache\UserPic, it is read through a
 * BackgroundWorker. Otherwise the default picture is shown and the url is loaded with a
 * BitmapImage, which is cached once it opens. The JToken constructor reads keys named after the
 * class's own properties.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;


namespace dratania.Models
{
    /// <summary>
    /// Only ProfileImageUI raises PropertyChanged. Every other property has a private setter and is
    /// fixed after construction.
    /// </summary>
    public class SimpleUser : INotifyPropertyChanged
    {
        /// <summary>
        /// PinYin is built by appending StringHelper.GetCharSpellCode for each character of the
        /// name, starting from null; a null name throws in the loop. The image load set off by
        /// ImgUrl runs later on the dispatcher, after construction finishes.
        /// </summary>
        public SimpleUser(String name, String id, string url, bool verified)
        {
            NameUI = name;
            Id = id;
            ImgUrl = url;
            this.verified = verified;
            foreach (var item in NameUI)
            {
                PinYin += StringHelper.GetCharSpellCode(item.ToString());
            }
        }
        /// <summary>
        /// PinYin is taken as stored, not recomputed. A missing key makes ToString throw, and with
        /// no catch here the constructor fails.
        /// </summary>
        public SimpleUser(JToken user)
        {
            NameUI = user["NameUI"].ToString();
            Id = user["Id"].ToString();
            ImgUrl = user["ImgUrl"].ToString();
            PinYin = user["PinYin"].ToString();
            this.verified = user["verified"].ToObject<bool>();
        }
        /// <summary>
        /// Works like the first constructor, reading the RawUser's current NameUI, id,
        /// profile_image_url and verified.
        /// </summary>
        public SimpleUser(RawUser user)
        {
            NameUI = user.NameUI;
            Id = user.id;
            ImgUrl = user.profile_image_url;
            this.verified = user.verified;
            foreach (var item in NameUI)
            {
                PinYin += StringHelper.GetCharSpellCode(item.ToString());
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
        private string _imgUrl;
        /// <summary>
        /// Each assignment posts one LoadThumbnailPic to the dispatcher.
        /// </summary>
        public string ImgUrl
        {
            get
            {
                return _imgUrl;
            }
            private set
            {
                _imgUrl = value;
                PicOption(ImgUrl);
            }
        }
       
        private string _name;
        public string NameUI
        {
            get
            {
                return _name;
            }
            private set
            {
                _name = value;
            }
        }
        private string _id;
        public string Id
        {
            get
            {
                return _id;
            }
            private set
            {
                _id = value;
            }
        }
        private string _pinYin;
        public string PinYin
        {
            get
            {
                return _pinYin;
            }
            private set
            {
                _pinYin = value;
            }
        }

        private bool _verified;
        public bool verified
        {
            get
            {
                return _verified;
            }
            private set
            {
                _verified = value;
            }
        }

        /// <summary>
        /// data is not used. The try covers only the BeginInvoke call, so exceptions inside
        /// LoadThumbnailPic happen later on the UI thread, outside it.
        /// </summary>
        public void PicOption(string data)
        {
            try
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                        {
                            LoadThumbnailPic();
                        }));
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(ex.Message);
                    }));
            }
        }
        /// <summary>
        /// Runs on the UI thread. An empty url never reaches the BitmapImage, because load_localPic
        /// treats it as handled. Setting CreateOptions to None lets the image load without waiting
        /// to be displayed, and ImageOpened then fires.
        /// </summary>
        public void LoadThumbnailPic()
        {
            if (!load_localPic())
            {
                load_defaultPic();
                var bi = new BitmapImage(new Uri(ImgUrl, UriKind.Absolute));
                bi.ImageOpened += downLoaded_Image;
                bi.CreateOptions = BitmapCreateOptions.None;
            }
        }
        /// <summary>
        /// Shows the opened image, saves it under createImageName(ImgUrl), then unsubscribes so the
        /// handler runs once per image.
        /// </summary>
        private void downLoaded_Image(object sender, RoutedEventArgs e)
        {
            var image = sender as BitmapImage;
            Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ProfileImageUI = image;
            }));
            FileHelper.SaveImage("\\Cache\\UserPic", createImageName(ImgUrl), image);
            image.ImageOpened -= downLoaded_Image;
        }
        public string createImageName(string raw)
        {
            string imgFileName = raw.ToString().Replace("http://", "");
            imgFileName = imgFileName.Replace("/", "");
            return imgFileName;
        }
        private void load_defaultPic()
        {
            Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ProfileImageUI = App.UserProfilePicDefault;
            }));
        }
        /// <summary>
        /// Returns true for an empty url after showing the default picture, and for an existing
        /// cache file once the background read has started. It returns false only when a non-empty
        /// url has no cached file.
        /// </summary>
        private bool load_localPic()
        {
            if (this.ImgUrl == string.Empty)
            {
                load_defaultPic();
                return true;
            }
            string imgFileName = createImageName(ImgUrl);

            if (FileHelper.FileExist("\\Cache\\UserPic", imgFileName))
            {
                BackgroundWorker _bg = new BackgroundWorker();
                _bg.DoWork += _bg_DoWork;
                var store = IsolatedStorageFile.GetUserStoreForApplication();
                // The application's isolated store is passed as the worker argument, which
                // _bg_DoWork reads back from e.Argument.
                _bg.RunWorkerAsync(store);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Rechecks the directory and the file on the worker thread; if either is missing,
        /// ProfileImageUI is set to null. The BitmapImage is created and filled inside the posted
        /// UI action. A read failure there, or any exception on the worker, sets
        /// App.MyTheme.UserImageDefault, not the App.UserProfilePicDefault used by load_defaultPic.
        /// </summary>
        void _bg_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string imgFileName = createImageName(ImgUrl);
                var fullpath = Path.Combine("\\Cache\\UserPic", imgFileName);
                var store = e.Argument as IsolatedStorageFile;
                if (!store.DirectoryExists("\\Cache\\UserPic"))
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => ProfileImageUI = null);
                }
                else if (!store.FileExists(fullpath))
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => ProfileImageUI = null);
                }
                else
                {
                    Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var image = new BitmapImage();
                            try
                            {
                                using (var reader = new IsolatedStorageFileStream(fullpath, FileMode.Open, store))
                                {
                                    image.SetSource(reader);
                                    reader.Close();
                                    reader.Dispose();
                                    ProfileImageUI = image;
                                }
                            }
                            catch
                            {
                                ProfileImageUI = App.MyTheme.UserImageDefault;
                            }
                        }));
                }
            }
            catch (Exception)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => ProfileImageUI = App.MyTheme.UserImageDefault);
            }
        }
        #region NotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handlers run on the calling thread. Every ProfileImageUI set in this class is inside a
        /// dispatcher action, so they run on the UI thread.
        /// </summary>
        void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
