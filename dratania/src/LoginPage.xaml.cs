/*
 * Login page that trades the entered name and password for an access token, stores the account,
 * and fetches the user's profile before opening the main page. The button handler disables input
 * and posts the credentials through GetTokenAPI. On success, LoginBack posts dispatcher work that
 * adds the account, sets up the theme and starts a UserListAPI request; that request's callback
 * saves the profile and navigates. On failure, LoginBack re-enables input and shows a message.
 * RestState is called after every token response so another attempt can start.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using dratania.APIs; 
using dratania.Models;
using dratania.Models.NetWorker;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace dratania
{
    public partial class LoginPage : PhoneApplicationPage
    {
        private string _name;
        private string _password;
        private GetTokenAPI _getToken;
        private UserListAPI _getUserInfo;

        public LoginPage()
        {
            InitializeComponent();
            // No progress bar is given to the worker; the page's own progressbar is shown and
            // hidden instead.
            _getToken = new GetTokenAPI(null, LoginBack, "https://api.weibo.com/oauth2/access_token");
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // With no signed-in user the back stack is emptied, so Back cannot return to earlier
            // pages.
            if (App.Accounts.CurrentUser == null)
            {
                while (NavigationService.CanGoBack)
                {
                    NavigationService.RemoveBackEntry();
                }
            }
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        { 
            // Both fields must be non-empty; otherwise the tap does nothing.
            if (tbName.Text.Length != 0 && tbPassWord.Password.Length != 0)
            {
                tbName.IsEnabled = false;
                tbPassWord.IsEnabled = false;
                progressbar.Visibility = Visibility.Visible;
                _name = tbName.Text;
                _password = tbPassWord.Password;
                // EscapeDataString keeps characters such as & or = in the name or password from
                // splitting the form body.
                string data = "client_id=YOUR_APP_KEY&client_secret=YOUR_APP_SECRET&grant_type=password&username=" + Uri.EscapeDataString(_name) + "&password=" + Uri.EscapeDataString(_password);
                // PostData must be set before Working_default starts the request.
                _getToken.PostData = data;
                _getToken.Working_default();
            }
        }

        private void LoginBack(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed)
            {
                if (_getToken.Error.StateCode == APIError.StateAPI.Completed)
                {
                    // The fields are read into UTF-8 byte arrays before the dispatcher hop. A key
                    // missing from the token response throws at ToString.
                    byte[] name = System.Text.Encoding.UTF8.GetBytes(_name);
                    byte[] password = System.Text.Encoding.UTF8.GetBytes(_password);
                    byte[] uid = System.Text.Encoding.UTF8.GetBytes(response.RawAsJobject["uid"].ToString());
                    byte[] token = System.Text.Encoding.UTF8.GetBytes(response.RawAsJobject["access_token"].ToString());
                    byte[] expiresin = System.Text.Encoding.UTF8.GetBytes(response.RawAsJobject["expires_in"].ToString());
                    byte[] remindin = System.Text.Encoding.UTF8.GetBytes(response.RawAsJobject["remind_in"].ToString());
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        App.Accounts.Add(name, password, uid, token, expiresin, remindin, true);

                        AppTheme.InitalTheme(App.Accounts.CurrentUser.Uid);

                        // A new profile request is built for each successful login, using the uid
                        // from the token response.
                        _getUserInfo = new UserListAPI(null, OnUserInfoCompleted, "https://api.weibo.com/2/users/show.json", response.RawAsJobject["uid"].ToString());
                        _getUserInfo.Working_default();
                    });
                    
                }
                else if (_getToken.Error.StateCode == APIError.StateAPI.Error)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        tbName.IsEnabled = true;
                        tbPassWord.IsEnabled = true;
                        progressbar.Visibility = Visibility.Collapsed; 
                        // Code 21325 gets a fixed wrong-credentials message; any other API error
                        // shows the server's error text.
                        MessageBox.Show(_getToken.Error.error_code.Equals("21325") ? "登录用户或密码错误" : _getToken.Error.error);

                    });
                }
            }

            // Code 21325 can also arrive as a transport error message, so it is checked here too;
            // any other transport error shows its own message.
            if (response.ResponseStatus == ResponseStatus.Error)
            {
                string errCode = response.ErrorMessage;
                switch (errCode)
                {
                    case "21325":
                    default:
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            tbName.IsEnabled = true;
                            tbPassWord.IsEnabled = true;
                            progressbar.Visibility = Visibility.Collapsed;
                            MessageBox.Show(errCode == "21325" ? "登录用户或密码错误" : errCode);

                        });
                        break;
                }
            }

            // Runs after every response, success or failure, so the token API accepts the next
            // attempt. The dispatcher work posted above may still be pending at this point.
            _getToken.RestState();
        }

        private void OnUserInfoCompleted(HttpWorkerResponse response)
        {
            // The profile is saved under a key that includes the uid, so each account keeps its
            // own copy.
            FileHelper.SaveDataToSetting("AccountUserInfo" + App.Accounts.CurrentUser.Uid, response.RawAsJtoken);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                progressbar.Visibility = Visibility.Collapsed;
                // If the friends timeline already holds statuses, the view model is reset and the
                // back stack cleared before navigating.
                if (App.ViewModel.FriendsTimeline.Statuses.Count > 0)
                {
                    App.ViewModel.ReSet();
                    while (NavigationService.CanGoBack)
                    {
                        NavigationService.RemoveBackEntry();
                    }
                }
                NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            });
        }
    }
}
