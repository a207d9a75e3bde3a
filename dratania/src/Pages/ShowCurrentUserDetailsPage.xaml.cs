/*
 * Shows the signed-in account's own profile and lets it change its avatar or go to profile
 * editing. On each load the profile is parsed from the JSON stored under "AccountUserInfo" plus
 * the account Uid. OnNavigatedTo records in _navigationMode whether a freshly clipped avatar
 * arrived through App.ImageCache. If one did, it shows and uploads that image, and Loaded then
 * leaves the picture alone. The upload result comes back to OnEditAvatarCompleted, which reports
 * success and resets the uploader.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using dratania.ViewModels;
using dratania.APIs;
using dratania.Models;
using Microsoft.Phone.Tasks;
using CaldeVia;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;



namespace dratania.Pages
{
    public partial class ShowCurrentUserDetailsPage : PhoneApplicationPage
    {
        UserDetails _userInfo;
        NavigationMode _navigationMode;
        PostFileAPI _editAvatar;
        public ShowCurrentUserDetailsPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ShowCurrentUserDetailsPage_Loaded);
            this.BottomBar.Background = new SolidColorBrush(App.MyTheme.AppBarBrush);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A Back arrival with a cached image named AVATAR_009 is treated as a return from the
            // clip page with a new avatar.
            if (e.NavigationMode == NavigationMode.Back && App.ImageCache != null && App.ImageCache.ImageName == "AVATAR_009")
            {
                _profileImage.Source = App.ImageCache.Image;
                _navigationMode = NavigationMode.Back;
                //Commit Post To Server:

                List<Models.NetWorker.HttpParameter> parameters = new List<Models.NetWorker.HttpParameter>();
                // "access_token=".Remove(12) drops the trailing "=" and leaves the name
                // "access_token"; the value is the decoded stored token.
                parameters.Add(new Models.NetWorker.HttpParameter() { Name = "access_token=".Remove("access_token=".Length - 1), Value = Account.Decode(App.Accounts.CurrentUser.Token) });
                // The image bytes go as the "image" form field, with the token parameter, to the
                // avatar upload endpoint. progressBar shows progress and OnEditAvatarCompleted
                // receives the result.
                _editAvatar = new PostFileAPI(progressBar, OnEditAvatarCompleted,
                "https://api.weibo.com/2/account/avatar/upload.json", App.ImageCache.ImageByte, "image", parameters);
                // Taken once, so a later Back (from EditUserInfo) does not upload it again.
                App.ImageCache = null;
                _editAvatar.Working_default();
            }
            else
            {
                // Every other arrival, including Back without a pending avatar, counts as New, so
                // Loaded shows the stored profile picture.
                _navigationMode = NavigationMode.New;
            }
            base.OnNavigatedTo(e);
        }



        void ShowCurrentUserDetailsPage_Loaded(object sender, RoutedEventArgs e)
        {
            String content = FileHelper.LoadSetting("AccountUserInfo"
                + App.Accounts.CurrentUser.Uid) as string;
            JToken TUserInfo = JToken.Parse(content);
            _userInfo = new UserDetails(TUserInfo, "\\Cache\\UserPic");
            //Init Data:
            if (_navigationMode == NavigationMode.New)
            {
                // Skipped after an avatar upload, so the stored picture address does not replace
                // the image just chosen.
                this._profileImage.Source = new BitmapImage(new Uri(_userInfo.UiElement.ProfileImage, UriKind.Absolute));
            }
            this._userName.Text = _userInfo.UserInfo.NameUI;
            this._userDetail.Text = _userInfo.UiElement.UserInfoStr;
            if (_userInfo.UserInfo.verified)
            {
                this.vreason.Visibility = Visibility.Visible;
                this.vreason.Text = "新浪认证: " + _userInfo.UserInfo.verified_reason;
            }
            this.describe.Text = "简介: " + _userInfo.UserInfo.description;
            this.blogUrl.Content = _userInfo.UserInfo.url;
            // Only an exactly empty url hides the link.
            if (_userInfo.UserInfo.url == string.Empty)
            {
                this.blogUrl.Visibility = Visibility.Collapsed;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string btnName = (sender as Button).Name;
            // The result of changeImage returns later through App.ImageCache in OnNavigatedTo.
            // edit passes the user to EditUserInfo by pushing it onto StackRawUser.
            if (btnName == "changeImage")
            {
                this.NavigationService.Navigate(new Uri("/Pages/ClipImagePage.xaml", UriKind.Relative));
            }
            if (btnName == "edit")
            {
                App.ViewModel.StackRawUser.Push(_userInfo.UserInfo);
                this.NavigationService.Navigate(new Uri("/Pages/EditUserInfo.xaml", UriKind.Relative));
            }
        }

        private void blogUrl_Click(object sender, RoutedEventArgs e)
        {
            string url = (sender as HyperlinkButton).Content as string;
            if (url != null)
            {
                WebBrowserTask task = new Microsoft.Phone.Tasks.WebBrowserTask()
                {
                    Uri = new Uri(url.Contains("://") ? url : "http://" + url, UriKind.Absolute)
                };
                task.Show();
            }
        }


        private void OnEditAvatarCompleted(Models.NetWorker.HttpWorkerResponse response)
        {
            // Success needs both the transport and the API state to report Completed. The prompt
            // is set through the dispatcher because it is a UI element.
            if (response.ResponseStatus == Models.NetWorker.ResponseStatus.Completed
    && _editAvatar.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.promptMSG.MessageContent = "头像更换完成!";
                    this.promptMSG.isShowed = true;
                }
                                       );
            }
            // The uploader is reset on success and failure alike; a failure shows no message.
            _editAvatar.RestState();
        }

    }
}
