/*
 * Page for editing the signed-in user's display name and description. The constructor pops the
 * user to edit from the main view model's StackRawUser and fills the two text boxes with that
 * user's data. Saving posts a form-encoded profile update. Only when both the HTTP exchange and
 * the API state report success does it patch the locally cached account JSON and navigate back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using dratania.APIs;
using dratania.Models.NetWorker;
using dratania.Models;
using Newtonsoft.Json.Linq;

namespace dratania.Pages
{
    public partial class EditUserInfo : PhoneApplicationPage
    {
        /// <summary>
        /// One request object is built in the constructor and reused for every save; only its
        /// PostData changes between sends.
        /// </summary>
        PostStringAPI _editProfile;
        RawUser _user;
        /// <summary>
        /// The name and description are kept in fields so OnEditCompleted writes the values that
        /// were actually sent into the cache.
        /// </summary>
        string _newName;
        string _des;
        // 构造函数
        public EditUserInfo()
        {
            InitializeComponent();
            _editProfile = new PostStringAPI(null, new Action<HttpWorkerResponse>(OnEditCompleted), "https://api.weibo.com/2/account/profile/basic_update.json");
            // Pop removes the user from the shared stack, so the caller must push exactly one
            // RawUser before navigating here; an empty stack fails at this line.
            _user = App.ViewModel.StackRawUser.Pop();
            _userName.Text = _user.screen_name;
            _describe.Text = _user.description;
            // Selecting the whole name lets the user overtype it at once.
            _userName.SelectAll();
            (this.ApplicationBar.Buttons[0] as Microsoft.Phone.Shell.ApplicationBarIconButton).Text = LanguageResource.save_title;
            ApplicationBar.BackgroundColor = App.MyTheme.AppBarBrush;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            _newName = _userName.Text;
            _des = _describe.Text;
            // An empty or null name sends nothing; an empty description is allowed and is sent as
            // an empty value.
            if (_newName != null && _newName.Length > 0)
            {
                // The stored token is decoded before use, and both user-entered values are
                // URL-encoded because the body is form-encoded; for example, a name containing "&"
                // would otherwise split into a separate field.
                _editProfile.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&screen_name=" + Extension.UrlEncode(_newName) + "&description=" + Extension.UrlEncode(_des);
                _editProfile.Working_default();
            }
        }
        private void OnEditCompleted(HttpWorkerResponse response)
        {
            // Success needs both the transport state and the parsed API state; on any failure the
            // method does nothing and the page stays open with the edited text.
            if (response.ResponseStatus == ResponseStatus.Completed && _editProfile.Error.StateCode == APIError.StateAPI.Completed)
            {
                // The cached profile JSON is keyed by "AccountUserInfo" plus the user's Uid; both
                // screen_name and name get the new name so local reads match the server.
                string content = FileHelper.LoadSetting("AccountUserInfo" + App.Accounts.CurrentUser.Uid) as string;
                JToken jObj = JToken.Parse(content);
                jObj["screen_name"] = _newName;
                jObj["name"] = _newName;
                jObj["description"] = _des;
                FileHelper.SaveDataToSetting("AccountUserInfo" + App.Accounts.CurrentUser.Uid, jObj);
                // Navigation is posted to the UI dispatcher so GoBack runs on the UI thread
                // whatever thread delivered the response.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                   this.NavigationService.GoBack();
                });
               
            }
        }


        /// <summary>
        /// The app bar button builds and sends the same request as save_Click, with the same
        /// empty-name check.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            _newName = _userName.Text;
            _des = _describe.Text;
            if (_newName != null && _newName.Length > 0)
            {
                _editProfile.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&screen_name=" + Extension.UrlEncode(_newName) + "&description=" + Extension.UrlEncode(_des);
                _editProfile.Working_default();
            }
        }
    }
}
