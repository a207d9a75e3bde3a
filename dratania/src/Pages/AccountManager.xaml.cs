using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using dratania.Models;
using dratania.ViewModels;

namespace dratania.Pages
{
    /// <summary>
    /// The account page MainPage's "account" entry opens: lists the signed-in accounts (one
    /// AccountManagerUnit each, from the user info saved at sign-in), switches to one, adds one
    /// through LoginPage and deletes one with FileHelper.DeleteAccount.
    /// </summary>
    public partial class AccountManager : PhoneApplicationPage
    {
        public ObservableCollection<AccountManagerUnit> Units { get; private set; }

        public AccountManager()
        {
            InitializeComponent();
            Units = new ObservableCollection<AccountManagerUnit>();
            PageTitle.Text = LanguageResource.add_account_title;
            this.DataContext = this;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            Units.Clear();
            string current = Account.Decode(App.Accounts.CurrentUser.Uid);
            foreach (Account account in App.Accounts.AccountsList)
            {
                JToken info = JToken.Parse(FileHelper.LoadSetting(FileHelper.ACCOUNT_USERINF_SETTING + account.Uid) as string);
                Units.Add(new AccountManagerUnit(info, FileHelper.IMAGE_OF_USER_CACHE_PATH, current));
            }
        }

        private void AccountList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AccountManagerUnit unit = AccountList.SelectedItem as AccountManagerUnit;
            if (unit != null)
            {
                AccountList.SelectedIndex = -1;
                if (unit.IsCurrentUserVisible != Visibility.Visible)
                {
                    SwitchTo(unit.AccountInfo.UserInfo.id);
                }
            }
        }

        private void AddAccount_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/LoginPage.xaml", UriKind.Relative));
        }

        private void DeleteAccount_Click(object sender, RoutedEventArgs e)
        {
            AccountManagerUnit unit = (sender as MenuItem).DataContext as AccountManagerUnit;
            FileHelper.DeleteAccount(unit.AccountInfo.UserInfo.id);
            Units.Remove(unit);
            // Deleting the current account switches to the first one left, or back to sign-in.
            if (App.Accounts.CurrentUser == null)
            {
                if (App.Accounts.Count > 0)
                {
                    SwitchTo(Account.Decode(App.Accounts.AccountsList[0].Uid));
                }
                else
                {
                    App.ViewModel.ReSet();
                    NavigationService.Navigate(new Uri("/LoginPage.xaml", UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// Makes the account current (its per-user settings and theme), empties the view model and
        /// opens MainPage afresh for it.
        /// </summary>
        private void SwitchTo(string uid)
        {
            App.Accounts.SetCurrentUser(uid);
            App.Accounts.Save();
            App.MyTheme = new AppTheme(FileHelper.LoadSetting(FileHelper.MY_THEME_SETTING + App.Accounts.CurrentUser.Uid) as string);
            App.ViewModel.ReSet();
            while (NavigationService.CanGoBack)
            {
                NavigationService.RemoveBackEntry();
            }
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }
    }
}
