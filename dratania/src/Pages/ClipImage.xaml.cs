/*
 * Lets the user pick or take a photo, then move and scale it with drag and pinch gestures, and
 * saves a 300 by 300 pixel render that starts at the clip frame's top-left corner. The chooser's
 * result becomes the source of the image element, and the gesture handlers change the element's
 * transform. The save button renders the image through a copy of that transform, hands the bitmap
 * with AVATAR_NAME to a new App.ImageCache, and navigates back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Resources;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO.IsolatedStorage;
using ImageTools;
using dratania.Models;


namespace dratania.Pages {
    public partial class ClipImage : PhoneApplicationPage {
        /// <summary>
        /// Passed along with the clipped picture to the ImageCache constructor.
        /// </summary>
        public const string AVATAR_NAME = "AVATAR_009";
        #region 属性
        PhotoChooserTask _photoTask;
        /// <summary>
        /// 要裁剪的原始图片
        /// </summary>
        BitmapImage MediaImage;
        #endregion
        #region 构造函数
        public ClipImage() {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ClipImage_Loaded);
        }
        /// <summary>
        /// Opens the photo chooser when the page first loads, not again when it shows after the
        /// chooser closes; cancelling it leaves the image empty.
        /// </summary>
        void ClipImage_Loaded(object sender, RoutedEventArgs e) {
            Loaded -= ClipImage_Loaded;
            _photoTask = new PhotoChooserTask();
            _photoTask.ShowCamera = true;
            _photoTask.Completed +=
                new EventHandler<PhotoResult>(TakePictureCompleted);
            _photoTask.Show();
        }
        #endregion
        #region 确保图片大小小于xPixl*yPixl，欲裁剪图片
        private void ApplicationBarIconButton_Click(object sender, EventArgs e) {
            WriteableBitmap bitMap = new WriteableBitmap(300, 300);
            GeneralTransform gTransform = clipField.TransformToVisual(imageSource);
            // p is the clip frame's top-left corner in the image element's coordinates.
            Point p = gTransform.Transform(new Point(0, 0));

            CompositeTransform trans = new CompositeTransform();
            trans.ScaleX = transform.ScaleX;
            trans.ScaleY = transform.ScaleY;
            // Shifting by -p times the scale moves that corner to the bitmap origin. With p = (40,
            // 60) and scale 2, image point (40, 60) goes to 80 - 80 = 0 and 120 - 120 = 0.
            trans.TranslateX = (0 - p.X) * trans.ScaleX;
            trans.TranslateY = (0 - p.Y) * trans.ScaleY;
            trans.CenterY = transform.CenterX;
            trans.CenterY = transform.CenterY;

            // Only the 300 by 300 pixels from the origin are kept, and Invalidate makes the
            // rendered pixels current before the conversion.
            bitMap.Render(imageSource, trans);
            bitMap.Invalidate();
            BitmapImage ChosenPhotoMedia = ImageCache.WriteableBitmap2BitmapImage(bitMap);

             App.ImageCache = new ImageCache(ChosenPhotoMedia, AVATAR_NAME, 100);
            NavigationService.GoBack();
        }

        #region 缩放和拖动

        double initialScale;

        private void GestureListener_PinchStarted(object sender, PinchStartedGestureEventArgs e) {
            // Storing the scale at pinch start keeps the zoom relative to it rather than
            // compounding it on every delta: a start of 1.5 and a distance ratio of 2 give 3.0.
            initialScale = transform.ScaleX;
        }

        private void GestureListener_PinchDelta(object sender, PinchGestureEventArgs e) {
            transform.ScaleX = initialScale * e.DistanceRatio;
            transform.ScaleY = initialScale * e.DistanceRatio;     
          
        }

        private void GestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e) {
            transform.TranslateX = transform.TranslateX + e.HorizontalChange;
            transform.TranslateY = transform.TranslateY + e.VerticalChange;            
        }
        #endregion

        #endregion

        #region 获取图片
        void TakePictureCompleted(object sender, PhotoResult result) {
            if (result.TaskResult == TaskResult.OK) {
                MediaImage = new BitmapImage();
                MediaImage.SetSource(result.ChosenPhoto);
                imageSource.Source = MediaImage;
            }
        }
        #endregion
    }
}
