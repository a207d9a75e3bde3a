/*
 * Shows one picture full screen from three URLs passed in the navigation query, and lets the user
 * zoom with pinch, move it with drag and save it from the app bar menu. The page creates its view
 * model in the constructor, initialises it with the URLs on navigation, and disposes it when the
 * user leaves by the back key or by tapping the image. The pinch and drag handlers change this
 * page's own transform.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using dratania.ViewModels;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using ImageTools.IO.Gif;
using ImageTools;
using ImageTools.Controls;


namespace dratania.Pages
{
    public partial class ImageBrowsePage : PhoneApplicationPage
    {
        #region 属性
        public string MinUrl { get; set; }
        public string MidUrl { get; set; }
        public string OriginalUrl { get; set; }
        private ImageBrowserViewModel _vm;
        #endregion


        #region 构造函数
        public ImageBrowsePage() {
            InitializeComponent();
            // The field is always null in a new page instance, so each page gets its own view
            // model.
            if (_vm == null) {
                _vm = new ImageBrowserViewModel();
            }
            DataContext = _vm;
            (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = LanguageResource.save_title;
        }
        #endregion
        #region 事件
        protected override void OnNavigatedTo(NavigationEventArgs e) {
            base.OnNavigatedTo(e);
            // The keys Min, Mid and HR must all be present, because the query string indexer
            // throws for a missing one.
            this.MinUrl = this.NavigationContext.QueryString["Min"];
            this.MidUrl = this.NavigationContext.QueryString["Mid"];
            this.OriginalUrl = this.NavigationContext.QueryString["HR"];
            // Only the small URL is checked; for a GIF the app bar is hidden, and the save item
            // with it.
            if (MinUrl.Contains(".gif")) { //针对gif显示,隐藏appbar
                ApplicationBar.IsVisible = false;
            }
            _vm.Init(MinUrl, MidUrl, OriginalUrl);
        }
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e) {
            // The view model is disposed without cancelling, so the back navigation still goes
            // ahead.
            base.OnBackKeyPress(e);
            _vm.Dispose();
        }
        private void ApplicationBarMenuItem_Click(object sender, EventArgs e) {
            _vm.SavePic();
            // Sets the page's message element to shown as soon as the save call returns.
            message.isShowed = true;
        }
        /// <summary>
        /// 退出该页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GestureListener_Tap(object sender, GestureEventArgs e) {
            NavigationService.GoBack();
            _vm.Dispose();
        }
        #endregion
        #region 操作图片
        #region 缩放
        double initialScale;

        private void GestureListener_PinchStarted(object sender, PinchStartedGestureEventArgs e) {
            // Zoom stays relative to the scale at pinch start: a start of 1.5 with a ratio of 2
            // gives 3.0.
            initialScale = transform.ScaleX;
        }

        private void GestureListener_PinchDelta(object sender, PinchGestureEventArgs e) {
            transform.ScaleX = initialScale * e.DistanceRatio;
            transform.ScaleY = initialScale * e.DistanceRatio;

        }
        #endregion
        #region 拖动
        private void GestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e) {
            transform.TranslateX = transform.TranslateX + e.HorizontalChange;
            transform.TranslateY = transform.TranslateY + e.VerticalChange;
        }
        #endregion
        #endregion
        
     }

}
