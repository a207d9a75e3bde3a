/*
 * Backs an image viewer. The constructor shows the cached preview from App.ImageCache at once, and
 * Init chooses a URL by network type and starts downloading a larger version: a BitmapImage for
 * still images, or an ImageTools ExtendedImage for GIFs. Download progress feeds ProgressValue. On
 * completion the progress bar is collapsed and the result appears through ViewImage or GifImage.
 * For still images the downloaded bitmap is also encoded to JPEG bytes, so SavePic can write them
 * under the cached image's name. Call the constructor, then Init, and Dispose to detach the
 * download handlers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using dratania.Models;
using ImageTools.IO.Gif;
using ImageTools;

namespace dratania.ViewModels
{
    public class ImageBrowserViewModel : INotifyPropertyChanged
    {

        public ImageBrowserViewModel()
        {
            ProgressBar = Visibility.Visible;
            ProgressValue = 0;
            // Requires App.ImageCache to be set; the preview is a fresh decode of its stored
            // bytes, and its name is kept for SavePic.
            ViewImage = App.ImageCache.Image;
            _imageName = App.ImageCache.ImageName;
            Indeterminate = false;
        }

        /// <summary>
        /// min, mid and original are the small, medium and original URLs; mid must be non-null
        /// because WapUrl is derived from it.
        /// </summary>
        public void Init(String min,String mid,String original)
        {
            HrUrl = original;
            MidUrl = mid;
            MinUrl = min;
            // If mid has no "bmiddle" substring, WapUrl ends up equal to mid.
            WapUrl = mid.Replace("bmiddle", "wap690");
            // GIF detection is a case-sensitive ".gif" substring test on the medium URL; GIFs get
            // ComImageHitTest false, still images true.
            if (!MidUrl.Contains(".gif"))
            {
                ComImageHitTest = true;
                // With no network a still image is not downloaded, so the preview stays and
                // ProgressBar remains Visible.
                if (App.NetType != Models.NetWorker.NetWorkType.None)
                {
                    _downloadImage = new BitmapImage(new Uri(this.getDownloadUrl(), UriKind.Absolute));
                    _downloadImage.ImageOpened += new EventHandler<RoutedEventArgs>(OnViewImageDownLoad);
                    _downloadImage.DownloadProgress += new EventHandler<DownloadProgressEventArgs>(DownloadImage_DownloadProgress);
                    // Without DelayCreation the bitmap is created without waiting to be shown; the
                    // handlers are attached first so no progress or open event is missed.
                    _downloadImage.CreateOptions = BitmapCreateOptions.None;
                }
            }
            else
            {
                ComImageHitTest = false;
                // The GIF decoder is registered with ImageTools before UriSource is set, so the
                // downloaded stream can be decoded.
                ImageTools.IO.Decoders.AddDecoder<GifDecoder>();
                _downloadGif = new ExtendedImage();
                _downloadGif.UriSource = new Uri(this.getDownloadUrl(), UriKind.Absolute);
                _downloadGif.DownloadProgress += new System.Net.DownloadProgressChangedEventHandler(DownloadGif_DownloadProgress);
                _downloadGif.DownloadCompleted += new OpenReadCompletedEventHandler(OnGifDownLoad);
            }
        }

        public void SavePic()
        {
            if (this._imageByte != null)
            {
                FileHelper.SaveImage(_imageByte, this._imageName);
            }
        }

        /// <summary>
        /// Removing handlers through new delegate instances works because delegates compare equal
        /// by target and method. Clearing _imageByte makes later SavePic calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_downloadImage != null)
            {
                _downloadImage.ImageOpened -= new EventHandler<RoutedEventArgs>(OnViewImageDownLoad);
                _downloadImage.DownloadProgress -= new EventHandler<DownloadProgressEventArgs>(DownloadImage_DownloadProgress);
            }
            if (_downloadGif != null)
            {
                _downloadGif.DownloadProgress -= new System.Net.DownloadProgressChangedEventHandler(DownloadGif_DownloadProgress);
                _downloadGif.DownloadCompleted -= new OpenReadCompletedEventHandler(OnGifDownLoad);
            }
            _imageByte = null;
        }

        private void OnViewImageDownLoad(object sender, RoutedEventArgs e)
        {
            ViewImage = (BitmapImage)sender;
            ProgressBar = Visibility.Collapsed;
            // Encoded at quality 100 for SavePic; the result is null if encoding fails, and then
            // nothing is saved.
            _imageByte = ImageCache.BitmapImageToBytes(ViewImage,100);
        }

        private void DownloadImage_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            // Both progress handlers report a 0 to 100 percentage into the same property.
            ProgressValue = e.Progress;
        }

        private void DownloadGif_DownloadProgress(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            ProgressValue = e.ProgressPercentage;
        }

        /// <summary>
        /// No bytes are captured for GIFs, so SavePic saves nothing after a GIF download.
        /// </summary>
        private void OnGifDownLoad(object sender, OpenReadCompletedEventArgs e)
        {
            GifImage = sender as ExtendedImage;
            ProgressBar = Visibility.Collapsed;
        }

        /// <summary>
        /// Wifi gets the original URL. Mobile gets WapUrl when the cached preview is more than
        /// twice as tall as it is wide (400x900: 900 &gt; 800), and MidUrl otherwise. Any other
        /// network type, including None on the GIF path, gets MidUrl.
        /// </summary>
        private String getDownloadUrl()
        {
            if (App.NetType == Models.NetWorker.NetWorkType.Wifi)
            {
                return this.HrUrl;
            }
            else if (App.NetType == Models.NetWorker.NetWorkType.Mobile)
            {
                if(App.ImageCache.HeightImage>App.ImageCache.WidthImage*2)
                {
                    return this.WapUrl;
                }
                else
                {
                    return this.MidUrl;
                }
            }
            else
            {
                return this.MidUrl;
            }
        }

        private BitmapImage _viewImage;
        public BitmapImage ViewImage
        {
            set
            {
                this._viewImage = value;
                NotifyPropertyChanged("ViewImage");
            }
            get
            {
                return _viewImage;
            }
        }

        private ExtendedImage _gifImage;
        public ExtendedImage GifImage
        {
            set
            {
                _gifImage = value;
                NotifyPropertyChanged("GifImage");
            }
            get
            {
                return _gifImage;
            }
        }

        private int _progressValue;
        public int ProgressValue
        {
            set
            {
                this._progressValue = value;
                NotifyPropertyChanged("ProgressValue");
            }
            get
            {
                return this._progressValue;
            }
        }

        private String _minUrl;
        public String MinUrl
        {
            set
            {
                this._minUrl = value;
                NotifyPropertyChanged("MinUrl");
            }
            get
            {
                return this._minUrl;
            }
        }

        private String _midUrl;
        public String MidUrl
        {
            set
            {
                this._midUrl = value;
                NotifyPropertyChanged("MidUrl");
            }
            get
            {
                return this._midUrl;
            }
        }

        private String _wapUrl;
        public String WapUrl
        {
            set
            {
                _wapUrl = value;
                NotifyPropertyChanged("WapUrl");
            }
            get
            {
                return _wapUrl;
            }
        }

        private String _hrUrl;
        public String HrUrl
        {
            set
            {
                this._hrUrl = value;
                NotifyPropertyChanged("HrUrl");
            }
            get
            {
                return this._hrUrl;
            }
        }

        private Visibility _progressBar;
        public Visibility ProgressBar
        {
            set
            {
                this._progressBar = value;
                NotifyPropertyChanged("ProgressBar");
            }
            get
            {
                return this._progressBar;
            }
        }

        private bool _indeterminate;
        public bool Indeterminate
        {
            set
            {
                this._indeterminate = value;
                NotifyPropertyChanged("Indeterminate");
            }
            get
            {
                return this._indeterminate;
            }
        }

        private Visibility _comImageVisibility;
        public Visibility ComImageVisibility
        {
            set
            {
                this._comImageVisibility = value;
                NotifyPropertyChanged("ComImageVisibility");
            }
            get
            {
                return this._comImageVisibility;
            }
        }

        private bool _comImageHitTest;
        /// <summary>
        /// True for still images and false for GIFs, as set by Init.
        /// </summary>
        public bool ComImageHitTest
        {
            set
            {
                this._comImageHitTest = value;
                NotifyPropertyChanged("ComImageHitTest");
            }
            get
            {
                return this._comImageHitTest;
            }
        }

        /// <summary>
        /// JPEG bytes of the downloaded still image; null until it opens and again after Dispose.
        /// </summary>
        private byte[] _imageByte;
        private String _imageName;
        private BitmapImage _downloadImage;
        private ExtendedImage _downloadGif;

        #region 属性

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached; the name must match the property name
        /// for bindings to update.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
