/*
 * Sets up the phone application, its root frame and its app-wide shared state: the lazily created
 * main view model, the signed-in accounts, the current theme, the default avatar and the network
 * type. The constructor runs its steps in a fixed order. It registers the global exception
 * handler, loads XAML, builds the root frame, loads accounts and the user's theme, and then hooks
 * frame navigation. Lifecycle handlers start analytics sessions and reload view-model data on
 * activation, and drop the view model on closing. The Navigating hook sends any request for the
 * main page to the login page while no user is signed in.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using Microsoft.Phone.Info;
using FlurryWP7SDK;
using dratania.Models;

namespace dratania
{
    public partial class App : Application
    {
        /// <summary>
        /// 要提供给应用程序绑定的视图模型。
        /// </summary>
        private static MainViewModel viewModel = null;

        /// <summary>
        /// Static and shared by every page, so all pages bind to one MainViewModel instance until
        /// Application_Closing clears the backing field.
        /// </summary>
        public static MainViewModel ViewModel
        {
            // A null backing field, at first start or after Application_Closing, makes the next
            // read build a fresh MainViewModel.
            get
            {
                // 延迟创建视图模式，直到需要使用它时再创建。
                if (viewModel == null)
                    viewModel = new MainViewModel();

                return viewModel;
            }
        }

        public static Models.ImageCache ImageCache { get; set; }
        public static System.Windows.Media.Imaging.BitmapImage UserProfilePicDefault { get; set; }
        public static Models.AppTheme MyTheme { get; set; }
        public static Models.NetWorker.NetWorkType NetType { get; set; }
        /// <summary>
        /// 提供对电话应用程序的根框架的轻松访问。
        /// </summary>
        /// <returns>电话应用程序的根框架。</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        /// <summary>
        /// Shared account store, created once in the constructor; the Navigating and crash handlers
        /// read CurrentUser from it.
        /// </summary>
        public static dratania.Models.Accounts Accounts;
        /// <summary>
        /// 构造函数
        /// </summary>
        public App()
        {
            // 全局异常处理程序。
            UnhandledException += Application_UnhandledException;
           
            // 标准 Silverlight 初始化
            InitializeComponent();

            // 特定于电话的初始化
            InitializePhoneApplication();
            // The theme is stored per user under "Theme" plus the user's Uid, so it can only be
            // loaded here when someone is already signed in; otherwise MyTheme is left unset by
            // this constructor.
            if (Accounts == null)
            {
                Accounts = new Accounts();
                if (Accounts.CurrentUser != null)
                {
                    string theme = FileHelper.LoadSetting("Theme" + Accounts.CurrentUser.Uid) as string;
                    App.MyTheme = new AppTheme(theme);
                }
            }

            // Fallback avatar shared by all pages; background creation lets the PNG decode without
            // blocking the UI thread.
            UserProfilePicDefault = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/avatar_default.png", UriKind.Relative));
            UserProfilePicDefault.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.BackgroundCreation;//以便异步加载图片
            
            // With a debugger attached, idle detection is turned off so the phone does not lock
            // and deactivate the app during a debug session.
            if (Debugger.IsAttached)
            {
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            // This must come after InitializePhoneApplication, because RootFrame is only created
            // there.
            RootFrame.Navigating += RootFrame_Navigating;
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            //启动Flurry会话以报告应用程序活动
            Api.StartSession("YOUR_FLURRY_API_KEY");
        }

        // 在激活应用程序(将其置于前台)时执行代码
        // 此代码在应用程序重新激活时不执行
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            FlurryWP7SDK.Api.StartSession("YOUR_FLURRY_API_KEY");
            // On reactivation the view model may be new or its data may not have been loaded, so
            // data is loaded only when IsDataLoaded is false.
            if (!ViewModel.IsDataLoaded)
            {
                ViewModel.LoadData();
            }
            if (e.IsApplicationInstancePreserved == false)
            {
                var p = ((App)Application.Current).RootFrame.Content;
            }
        }

        // 在停用应用程序(发送到后台)时执行代码
        // 此代码在应用程序关闭时不执行
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // 在关闭应用程序时执行代码(例如，用户点击“后退”)
        // 此代码在应用程序停用时不执行
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Clearing the backing field means a later ViewModel read starts from an empty
            // MainViewModel.
            viewModel = null;
        }

        // 导航失败时执行代码
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // All handling here, including the Flurry error log, happens only with a debugger
            // attached.
            if (Debugger.IsAttached)
            {
                // 导航已失败；强行进入调试器
                FlurryWP7SDK.Api.LogError("error",e.Exception);
                System.Diagnostics.Debugger.Break();
            }
        }

        // 出现未处理的异常时执行代码
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // The whole body runs only under a debugger; it shows the message and stack, logs to
            // Flurry, resets crash state for the current user's Uid and then breaks.
            if (Debugger.IsAttached)
            {
                // 出现未处理的异常；强行进入调试器
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                         // The dialog is posted to the deployment dispatcher so it is shown on the
                         // UI thread whatever thread raised the exception.
                         MessageBox.Show("error: " + e.ExceptionObject.Message + "\nerrorStack: " + e.ExceptionObject.StackTrace);
                });
                FlurryWP7SDK.Api.LogError("error: " + e.ExceptionObject.Message + "errorStack: " + e.ExceptionObject.StackTrace, e.ExceptionObject.InnerException);
                FileHelper.CrashReset(App.Accounts.CurrentUser.Uid);
                System.Diagnostics.Debugger.Break();
            }
        }

        // 在应用程序首次导航前的每个导航跳转执行代码
        private void RootFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // The match is a substring test, so any URI containing "/MainPage.xaml", query string
            // included, is checked and all other navigations pass through.
            if (!e.Uri.ToString().Contains("/MainPage.xaml"))
                return;
            if (App.Accounts.CurrentUser == null)
            {
                // Cancelling alone would leave the user nowhere, so the login navigation is queued
                // on the dispatcher and runs after this cancelled navigation has unwound.
                e.Cancel = true;
                RootFrame.Dispatcher.BeginInvoke(() =>
                {
                    //先取消对mainpage的跳转，再跳转到loginpage
                    RootFrame.Navigate(new Uri("/LoginPage.xaml", UriKind.RelativeOrAbsolute));
                });

            }
        }

        /// <summary>
        /// 点击tile按钮以后直接调用此函数显示全局信息
        /// </summary>
        /// <param name="content"></param>
        public static void GlobalMessage(string content)
        {
            // The message goes only to the page now in the frame, and only if that page implements
            // IGlobalMessage; otherwise it is dropped silently.
            PhoneApplicationPage p=((App)Application.Current).RootFrame.Content as PhoneApplicationPage;
            var vp = p as ViewModels.IGlobalMessage;
            if (vp != null)
                vp.ShowMessage(content);
            p = null;
        }

        // 初始化电话应用程序(避免类似于品牌的启动画面的初始化)
        private void InitializePhoneApplication()
        {
            // The flag makes a second call a no-op, so only one RootFrame and one set of frame
            // handlers can exist.
            if (phoneApplicationInitialized)
                return;

            // 创建框架，但先不要将它设置为 RootVisual；这允许在
            // 应用程序运行之前显示启动画面。
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is not set yet; CompleteInitializePhoneApplication does that on the first
            // Navigated event, so the splash screen stays up until the first page has loaded.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航失败
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 确保我们尚未初始化此项
            phoneApplicationInitialized = true;
        }

        // 在应用程序呈现第一个视觉效果后执行的代码
        // 它还可以延长启动画面显示的时间(见下文)
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 设置根视觉效果，允许应用程序呈现
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;
            // 删除此处理程序，因为不再需要
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #region 电话应用程序初始化

        // 避免双重初始化
        private bool phoneApplicationInitialized = false;

        #endregion
    }
}
