/*
 * Shows the current user's preferences and writes each change both to App.MyTheme and to a setting
 * whose key is the preference name followed by the user's Uid, so each account keeps its own
 * values. The constructor sets every control from App.MyTheme and remembers the language. A
 * language change is applied only when leaving by the back key, which resets navigation to the
 * main page. A background worker deletes the two image cache folders and reports the result in a
 * message on the page.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using dratania.Models;

namespace dratania.Pages
{
    public partial class SettingPage : PhoneApplicationPage
    {
        /// <summary>
        /// Language on entering the page; OnBackKeyPress compares it with App.MyTheme.Language to
        /// tell whether a change must be applied.
        /// </summary>
        private string _currentLanguage;

        private BackgroundWorker _bgWorker;

        public SettingPage()
        {
            InitializeComponent();

            // Setting IsChecked here can raise the Checked and Unchecked handlers; they save only
            // when the value differs from App.MyTheme, so nothing is rewritten.
            if (App.MyTheme.ShowPic)
            {
                ShowPic.IsChecked = true;
            }
            else
            {
                ShowPic.IsChecked = false;
            }

            if (App.MyTheme.PlaySound)
            {
                Playsound.IsChecked = true;
            }
            else
            {
                Playsound.IsChecked = false;
            }

            if (App.MyTheme.LocationAccess)
            {
                Location.IsChecked = true;
            }
            else
            {
                Location.IsChecked = false;
            }

            // Any value other than "20" selects the second item.
            if (App.MyTheme.RefreshCount == "20")
            {
                RefreshCount.SelectedIndex = 0;
            }
            else
                RefreshCount.SelectedIndex = 1;

            // h selects 0, m selects 1, and any other value, including an unset one, selects 2.
            if (App.MyTheme.ImageQuality == "h")
                ImageQuality.SelectedIndex = 0;
            else
                if (App.MyTheme.ImageQuality == "m")
                    ImageQuality.SelectedIndex = 1;
                else
                    ImageQuality.SelectedIndex = 2;

            if (App.MyTheme.Language == "zh-CN")
                Language.SelectedIndex = 0;
            else
                Language.SelectedIndex = 1;
            _currentLanguage = App.MyTheme.Language;


            // One worker per page, so one clear runs at a time; its handlers are attached before
            // any click can start it.
            _bgWorker = new BackgroundWorker();
            _bgWorker.WorkerSupportsCancellation = true;
            _bgWorker.DoWork += bgWorker_DoWork;
            _bgWorker.RunWorkerCompleted += bw_RunWorkerCompleted;
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (_currentLanguage != App.MyTheme.Language)
            {
                // Emptying the back stack leaves the main page opened next as the only page in
                // history, so no page built under the old language can be returned to.
                while (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.RemoveBackEntry();
                }
                App.MyTheme.SetLanguage();
                this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                // The back key is taken over by that navigation; with the stack cleared it would close the app.
                e.Cancel = true;
            }
            base.OnBackKeyPress(e);
        }


        private void ShowPic_Checked(object sender, RoutedEventArgs e)
        {
            if (App.MyTheme.ShowPic == false)
            {
                // The key is per user: for Uid 123 it is ShowPic123. The guard stops a repeat save
                // when the box is set to the value already held.
                FileHelper.SaveDataToSetting("ShowPic" + App.Accounts.CurrentUser.Uid, bool.TrueString);
                App.MyTheme.ShowPic = true;
                App.ViewModel.OpenListItemPic();
            }
        }

        private void ShowPic_Unchecked(object sender, RoutedEventArgs e)
        {
            if (App.MyTheme.ShowPic)
            {
                FileHelper.SaveDataToSetting("ShowPic" + App.Accounts.CurrentUser.Uid, bool.FalseString);
                App.MyTheme.ShowPic = false;
                App.ViewModel.CloseListItemPic();
            }
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                progressBar.Visibility = Visibility.Visible;
                // RunWorkerAsync throws while a clear is still running; the empty catch drops
                // that, so a second tap during a clear does nothing.
                _bgWorker.RunWorkerAsync();
            }
            catch (Exception)
            {
            }
        }

        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread; an exception from either delete ends the work and
            // reaches the completion handler as e.Error.
            FileHelper.DeleteFolder("\\Cache\\StatusImage");
            FileHelper.DeleteFolder("\\Cache\\UserPic");
        }

        /// <summary>
        /// Runs after both folders are deleted, and it also runs if the delete threw; then the
        /// error is shown instead.
        /// </summary>
        public void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                progressBar.Visibility = Visibility.Collapsed;
                clearButton.IsEnabled = true;
                timelineMSG.MessageContent = e.Error == null ? "清理完毕!" : e.Error.Message;
                timelineMSG.isShowed = true;
            });
        }
        private void Playsound_Checked(object sender, RoutedEventArgs e)
        {
            if (App.MyTheme.PlaySound == false)
            {
                FileHelper.SaveDataToSetting("PlaySound" + App.Accounts.CurrentUser.Uid, bool.TrueString);
                App.MyTheme.PlaySound = true;
            }
        }

        private void Playsound_Unchecked(object sender, RoutedEventArgs e)
        {
            if (App.MyTheme.PlaySound == true)
            {
                FileHelper.SaveDataToSetting("PlaySound" + App.Accounts.CurrentUser.Uid, bool.FalseString);
                App.MyTheme.PlaySound = false;
            }
        }

        private void RefreshCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The field can still be null if the event fires while InitializeComponent loads the
            // page, before the field is assigned.
            if (RefreshCount != null && RefreshCount.SelectedIndex != -1)
            {
                // The item's text is saved as it stands, such as "20"; the constructor treats any
                // other stored value as the second item.
                string value = (RefreshCount.SelectedItem as ContentControl).Content as string;
                if (value != App.MyTheme.RefreshCount)
                {
                    FileHelper.SaveDataToSetting("RefreshCount" + App.Accounts.CurrentUser.Uid, value);
                    App.MyTheme.RefreshCount = value;
                }
            }
        }

        private void ImageQuality_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ImageQuality != null && ImageQuality.SelectedIndex != -1)
            {
                string value = (ImageQuality.SelectedItem as ContentControl).Content as string;
                if (value != App.MyTheme.ImageQuality)
                {
                    // The three labels become the codes h, m and l that the constructor reads
                    // back.
                    if (value == "高")
                        value = "h";
                    if (value == "中")
                        value = "m";
                    if (value == "低")
                        value = "l";
                    FileHelper.SaveDataToSetting("ImageQuality" + App.Accounts.CurrentUser.Uid, value);
                    App.MyTheme.ImageQuality = value;
                }
            }
        }

        private void Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Language != null && Language.SelectedIndex != -1)
            {
                string value = (Language.SelectedItem as ContentControl).Content as string;
                if (value == "中文")
                    value = "zh-CN";
                if (value == "English")
                    value = "en-US";
                // Saved on every selection without comparing; the new language takes effect only
                // in OnBackKeyPress.
                FileHelper.SaveDataToSetting("Language" + App.Accounts.CurrentUser.Uid, value);
                App.MyTheme.Language = value;
            }
        }

        private void Location_Checked(object sender, RoutedEventArgs e)
        {
            if (App.MyTheme.LocationAccess == false)
            {
                // Same per-user key and guard as ShowPic, but nothing else is updated.
                FileHelper.SaveDataToSetting("LocationAccess" + App.Accounts.CurrentUser.Uid, bool.TrueString);

                App.MyTheme.LocationAccess = true;
            }
        }

        private void Location_Unchecked(object sender, RoutedEventArgs e)
        {
            if (App.MyTheme.LocationAccess == true)
            {
                FileHelper.SaveDataToSetting("LocationAccess" + App.Accounts.CurrentUser.Uid, bool.FalseString);

                App.MyTheme.LocationAccess = false;
            }
        }


    }
}
