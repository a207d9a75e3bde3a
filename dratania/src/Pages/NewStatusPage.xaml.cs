/*
 * Screen for composing a status, bound to a NewStatusViewModel. OnNavigatedTo chooses one setup
 * path from the query string and application state: launch from a pinned tile, return with a user
 * to mention, resuming the camera, loading a draft, or feedback mode. Edit helpers add mentions,
 * topics, emotions and place names to tbContent. A stack of inserted emotion strings lets the
 * backspace button remove a whole emotion. When launched from the tile, the page waits for the
 * static OnStatusSent event before going back; otherwise it goes back right after Send. Leaving by
 * Back with unsent text offers to save a draft.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using dratania.Models;
using dratania.ViewModels;
using System.Collections.Generic;
using Microsoft.Phone.Shell;
namespace dratania.Pages
{	
	public partial class NewStatusPage : PhoneApplicationPage
    {
        private NewStatusViewModel _vm = null;
        /// <summary>
        /// Emotion strings in the order they were inserted. Backspace pops the top one only while
        /// the text still ends with it.
        /// </summary>
        private Stack<string> EmotionText;
        /// <summary>
        /// Set when the send button navigates back, so OnNavigatedFrom does not offer to save a
        /// draft of text that was already sent.
        /// </summary>
        private bool _isSent;
        /// <summary>
        /// Set when the takePic button toggles picMenu, so the OptionStatus_Tap of that same tap
        /// leaves the menu alone. OptionStatus_Tap then clears it.
        /// </summary>
        private bool _isHandled;
		// 构造函数
		public NewStatusPage()
		{
			InitializeComponent();
            EmotionText = new Stack<string>();
            // _vm starts null, so this always creates the view model that every handler below
            // uses.
            if (_vm == null)
                _vm = new NewStatusViewModel();
            _isSent = false;
            DataContext = _vm;
            ApplicationBar.BackgroundColor = App.MyTheme.AppBarBrush;
            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri("\\Theme\\" + App.MyTheme.Name + "\\button_send.png", UriKind.Relative);
            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = LanguageResource.send_title;

            // Remaining characters are MaxLength minus the current length. For example, with
            // MaxLength 140 and empty text it shows 140; tbContent_TextChanged keeps it updated.
            remainCount.Text = (tbContent.MaxLength-tbContent.Text.Length).ToString();

            // Loaded is unsubscribed again in OnNavigatedFrom.
            this.Loaded += NewStatusPage_Loaded;
        }

        private void NewStatusPage_Loaded(object sender, RoutedEventArgs e)
        {
            // A pinned tile is recognised by the marker in its URI. ApplicationBarIconButton_Click
            // uses the same test, so the menu text stays consistent with the pin toggle.
            var st = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=FromTile"));
            if (st != null)
                (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = LanguageResource.pincancel_title;
            else
                (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = LanguageResource.pinstart_title;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Only the first matching branch runs, so a tile launch never also loads a draft or
            // opens the camera.
            if (NavigationContext.QueryString.Keys.Contains("DefaultTitle"))
            {
                // Removing the handler before adding it keeps repeated navigations from attaching
                // the static event handler twice.
                NewStatusViewModel.OnStatusSent -= NewStatusViewModel_OnStatusSent;
                NewStatusViewModel.OnStatusSent += NewStatusViewModel_OnStatusSent;
                // A non-empty RawTokenFromTile marks a tile launch. Send then keeps the page open,
                // and OnNavigatedFrom skips the draft prompt.
                _vm.RawTokenFromTile = new Accounts().CurrentUser.Token;
                if (PhoneApplicationService.Current.State.ContainsKey("user"))
                {
                    // A SimpleUser left in state under "user" becomes an "@name " mention. It is
                    // then removed so a later navigation does not add it again.
                    string name = (PhoneApplicationService.Current.State["user"] as SimpleUser).NameUI;
                    tbContent.Text += "@" + name + " ";
                    PhoneApplicationService.Current.State.Remove("user");
                }
            }
            else if (e.NavigationMode == NavigationMode.Back && PhoneApplicationService.Current.State.ContainsKey("user"))
            {
                string name = (PhoneApplicationService.Current.State["user"] as SimpleUser).NameUI;
                tbContent.Text += "@" + name + " ";
                PhoneApplicationService.Current.State.Remove("user");
            }
            else if (NavigationContext.QueryString.ContainsKey("state"))
            {
                // Removing "state" stops a later OnNavigatedTo on this page from opening the
                // camera again.
                NavigationContext.QueryString.Remove("state");
                emotionField.Visibility = Visibility.Collapsed;
                _vm.TakePictrue();
            }
            else if (PhoneApplicationService.Current.State.ContainsKey("draft"))
            {
                Draft draft = PhoneApplicationService.Current.State["draft"] as Draft;
                tbContent.Text = draft.Text;
                // Puts the caret after the restored draft text.
                tbContent.SelectionStart = tbContent.Text.Length;
                _vm.InitDataFromDraft(draft);
                PhoneApplicationService.Current.State.Remove("draft");

                // The draft stays in application state under "senddraft" after the "draft" entry
                // is removed.
                PhoneApplicationService.Current.State["senddraft"] = draft;
            }
            else if (e.Uri.ToString().Contains("feedback"))
            {
                // Feedback mode allows 1000 characters and hides the tool buttons and the counter.
                tbContent.MaxLength = 1000;
                ButtonField.Visibility = Visibility.Collapsed;
                remainCount.Visibility = Visibility.Collapsed;
            }
        }

        void NewStatusViewModel_OnStatusSent(string msg)
        {
            // Unsubscribes first, so one subscription reacts to only one send.
            NewStatusViewModel.OnStatusSent -= NewStatusViewModel_OnStatusSent;
            // The message box and the navigation run through the UI dispatcher; the page goes back
            // only after the user confirms with OK.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (MessageBox.Show(msg) == MessageBoxResult.OK)
                        this.NavigationService.GoBack();
                });

        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Offers a draft only when there is text, the page was not opened from the tile, the
            // user is going Back, and nothing was sent.
            if (tbContent.Text.Length > 0 && _vm.RawTokenFromTile.Length == 0 && e.NavigationMode == NavigationMode.Back && !_isSent)
            {
                if (MessageBox.Show("保存到草稿箱吗?", string.Empty, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Draft draft = null;
                    // A chosen picture is saved as bytes taken from the view model's
                    // CameraButtonImage.
                    if (_vm.ChoosedPic)
                        draft = new Draft(tbContent.Text, ImageCache.BitmapImageToBytes(_vm.CameraButtonImage,100));
                    else 
                        draft = new Draft(tbContent.Text, null);
                    Draft.Save(draft);
                }
            }           

            base.OnNavigatedFrom(e);
            this.Loaded -= NewStatusPage_Loaded;
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // While the location list is shown, Back closes the list (through the view model's
            // LocationListVisibility) and cancels leaving the page.
            if (_locationCanvas.Visibility == Visibility.Visible)
            {
                _vm.LocationListVisibility = Visibility.Collapsed;
                e.Cancel = true;
            }
            else
            { 
                base.OnBackKeyPress(e);

            }
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // The send icon button and the pin menu item share this handler; the sender's type
            // tells them apart.
            if (sender.GetType() == typeof(ApplicationBarIconButton))
            {
                // Moves focus off tbContent before sending.
                locationButton.Focus();
                _vm.Send(tbContent.Text,NavigationService.Source.ToString().Contains("feedback"));
                // A normal launch marks the status as sent and goes back at once. A tile launch
                // stays here until OnStatusSent fires.
                if (_vm.RawTokenFromTile.Length == 0)
                {
                    _isSent = true;
                    NavigationService.GoBack();
                }
            }
            else
            {
                // Pin toggle: if no tile exists, one is created with the DefaultTitle=FromTile URI
                // that OnNavigatedTo and Loaded check for; otherwise the existing tile is deleted.
                // The menu text flips to match.
                var st = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=FromTile"));
                if (st == null)
                {
                    StandardTileData data = new StandardTileData
                    {
                        BackgroundImage = new Uri("NewStatusPinStart_icon.png", UriKind.Relative),                     
                        Title = "新微博"
                    };
                    (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = LanguageResource.pincancel_title;
                    ShellTile.Create(new Uri("/Pages/NewStatusPage.xaml?DefaultTitle=FromTile", UriKind.Relative), data);
                }
                else
                {
                    (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = LanguageResource.pinstart_title;
                    st.Delete();
                }
            }
        }

        private void OptionStatus_Tap(object sender, GestureEventArgs e)
        {
            string tag = (sender as FrameworkElement).Tag.ToString();
            // Taps on the layout roots close picMenu, except during the tap that just opened it
            // through the takePic button.
            if (tag != null && !_isHandled )
            {
                switch (tag)
                {
                    case "sublayoutRoot":
                    case "layoutRoot":
                        picMenu.IsOpen = false;
                        break;
                    default:
                        break;
                }
            }
            // The tap is always marked handled, and the one-shot flag is cleared.
            e.Handled = true;
            _isHandled = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string tag = (sender as FrameworkElement).Tag.ToString();

            // Picture menu: pick a new picture or delete the current one; the menu closes in
            // either case.
            switch (tag)
            {
                case "reChoose":
                    _vm.TakePictrue();
                    break;
                case "delete":
                    _vm.deletePic();
                    break;
                default:
                    break;
            }

            picMenu.IsOpen = false;
        }


        private void tbContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            remainCount.Text = (tbContent.MaxLength-tbContent.Text.Length).ToString();
        }

        #region 表情,话题的方法
        private void Emotion_Button_Click(object sender, RoutedEventArgs e)
        {
            string emotionStr = (sender as Button).Tag as string;
            int length = emotionStr.Length;
            // The emotion is added only if the total length stays strictly below TEXT_COUNT. For
            // example, with a limit of 140, 136 characters plus a 4-character emotion (140) is
            // rejected.
            if (tbContent != null && (tbContent.Text.Length + length) < StringHelper.TEXT_COUNT)
            {
                EmotionText.Push(emotionStr);
                tbContent.Text += emotionStr;
            }

        }

        private void EmotionFunSel_Button_Click(object sender, RoutedEventArgs e)
        {
            switch ((sender as Button).Name)
            {
                case "imgEmotion":
                    imgEmotionList.Visibility = Visibility.Visible;
                    strEmotionList.Visibility = Visibility.Collapsed;
                    break;
                case "strEmotion":
                    imgEmotionList.Visibility = Visibility.Collapsed;
                    strEmotionList.Visibility = Visibility.Visible;
                    break;
                // Removes only an emotion that is still at the end of the text. For example,
                // "hi[ok]" with "[ok]" on top becomes "hi" and the stack is popped. If the user
                // has typed after the emotion, nothing changes.
                case "backspace":
                    if (EmotionText.Count > 0)
                    {
                        string lastEmotion = EmotionText.Peek();
                        if (tbContent.Text.Length < lastEmotion.Length)
                            break;
                        string tail = tbContent.Text.Substring(tbContent.Text.Length - lastEmotion.Length, lastEmotion.Length);
                        if (lastEmotion == tail)
                        {
                            tbContent.Text = tbContent.Text.Remove(tbContent.Text.Length - lastEmotion.Length, lastEmotion.Length);
                            EmotionText.Pop();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private void JumpButton_Click(object sender, RoutedEventArgs e)
        {
            string tag = (sender as FrameworkElement).Tag.ToString();
            if (tag != null)
            {
                switch (tag)
                {
                    case "takePic":
                        emotionField.Visibility = Visibility.Collapsed;
                        // The first tap opens the camera. Once a picture is chosen, taps toggle
                        // picMenu instead, and _isHandled stops OptionStatus_Tap from closing it
                        // straight away.
                        if (_vm.ChoosedPic == false)
                            _vm.TakePictrue();
                        else
                        {
                            _isHandled = true;
                            picMenu.IsOpen = picMenu.IsOpen == true ? false : true;
                        }
                        break;
                    case "trend":
                        emotionField.Visibility = Visibility.Collapsed;
                        tbContent.Focus();
                        // Adds an empty topic and puts the caret between the two '#'. For example,
                        // "abc" becomes "abc##" with SelectionStart 4.
                        tbContent.Text += "##";
                        tbContent.SelectionStart = tbContent.Text.Length - 1;
                        break;
                    case "metion":
                        emotionField.Visibility = Visibility.Collapsed;
                        // Mode=1 search picks a user, who comes back through the "user" state
                        // entry handled in OnNavigatedTo.
                        NavigationService.Navigate(new Uri("/Pages/SearchPage.xaml?Mode=1", UriKind.Relative));
                        break;
                    case "emoticon":
                        if (emotionField.Visibility == Visibility.Collapsed)
                            emotionField.Visibility = Visibility.Visible;
                        else
                            emotionField.Visibility = Visibility.Collapsed;
                        break;
                    case "location":
                        emotionField.Visibility = Visibility.Collapsed;
                        // Location permission is asked once. After consent it is stored per user
                        // under "LocationAccess" plus the user's Uid, and in App.MyTheme.
                        if (App.MyTheme.LocationAccess == true)
                        {
                            _vm.ProgressBarVisibility = Visibility.Visible;
                            _vm.LocationService();
                        }
                        else if (MessageBox.Show("允许使用您的地理位置吗?", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            App.MyTheme.LocationAccess = true;
                            FileHelper.SaveDataToSetting("LocationAccess" + App.Accounts.CurrentUser.Uid, bool.TrueString);
                            _vm.ProgressBarVisibility = Visibility.Visible;
                            _vm.LocationService();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void SensoryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 lets the same place be chosen again. It also raises
            // this handler once more, which the -1 check ignores.
            if (_locationList.SelectedIndex != -1)
            {
                LocationByJiePang location = _locationList.SelectedValue as LocationByJiePang;
                // The place is added as a topic, "我在:#name#".
                tbContent.Text += "我在:#" + location.name + "#";
                _vm.LocationListVisibility = Visibility.Collapsed;
                _locationList.SelectedIndex = -1;
            }
        }
        #endregion

        private void tbContent_Loaded(object sender, RoutedEventArgs e)
        {
           
            // Puts the caret at the end and focuses the box, so typing continues after any mention
            // or draft text inserted during navigation.
            this.tbContent.SelectionStart = tbContent.Text.Length;
            this.tbContent.Focus();
        }
    }
}
