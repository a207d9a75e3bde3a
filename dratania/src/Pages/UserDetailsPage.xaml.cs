/*
 * Shows another user's profile on a pivot with statuses, friends, followers and details, all
 * filled by a UserDetailsViewModel. The user comes from the top of App.ViewModel.StackRawUser: the
 * caller pushes it, this page only peeks, and the hardware Back key pops it, so the stack follows
 * the page stack. Selecting a pivot item asks the view model to call its API by that item's name.
 * Tapping a status pushes it onto StackRawStatus and opens the detail page, and tapping a picture
 * opens the image browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using dratania.ViewModels;
using System.Windows.Navigation;
using dratania.Models;
using Microsoft.Phone.Shell;
using dratania.ViewModels.Behaviors.ListBoxSet;
using System.ComponentModel;
using CaldeVia;
using Microsoft.Phone.Tasks;
namespace dratania.Pages
{
    public partial class UserDetailsPage : PhoneApplicationPage
    {
        UserDetailsViewModel _vm;
        public UserDetailsPage()
        {
            InitializeComponent();
            if (_vm == null)
            {
                _vm = new UserDetailsViewModel();
            }
            this.DataContext = _vm;
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri("\\Theme\\" + App.MyTheme.Name + "\\home_button_refresh.png", UriKind.Relative);
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = LanguageResource.refresh_title;
            this.ApplicationBar.BackgroundColor = App.MyTheme.AppBarBrush;


        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // A Back arrival keeps what the view model already loaded. Any other arrival
            // initialises it for the top user, and Peek needs the caller to have pushed one.
            if (e.NavigationMode != NavigationMode.Back)
            {
                RawUser user = App.ViewModel.StackRawUser.Peek();
                _vm.Init(user, this.statusList, this.friendsList, this.followersList, this.progressBar);
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // The Pop is guarded, so an empty stack does not throw.
            if (App.ViewModel.StackRawUser.Count > 0)
            {
                App.ViewModel.StackRawUser.Pop();
            }
            this.statusList.UnloadedOP();
            this.followersList.UnloadedOP();
            this.friendsList.UnloadedOP();
            // _vm is nulled after Dispose; _pivot_SelectionChanged checks for null, so a later
            // pivot change calls nothing.
            _vm.Dispose();
            _vm = null;
            base.OnBackKeyPress(e);
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            string tag = (sender as Button).Tag.ToString();
            // Tags map to pivot positions: Following to 1, Friends to 2 and Details to 3. Any
            // other tag leaves the pivot as it is.
            switch (tag)
            {
                case "Following":
                    this._pivot.SelectedIndex = 1;
                    break;

                case "Friends":
                    this._pivot.SelectedIndex = 2;
                    break;

                case "Details":
                    this._pivot.SelectedIndex = 3;
                    break;
            }
        }

        private void StatusList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox bindingList = sender as ListBox;
            // The reset to -1 at the end raises this event again with index -1, which this check
            // ignores. The reset also lets the same status be tapped again.
            if (bindingList.SelectedIndex != -1)
            {
                RawStatus status = bindingList.SelectedValue as RawStatus;
                if (status != null)
                {
                    //Cache the image to the global state:
                    if (status.HasPicUI == Visibility.Visible || ((status.HasRetweetStatusUI == Visibility.Visible)
                        && (status.retweeted_status.HasPicUI == Visibility.Visible)))
                    {
                        ListBoxItem item = bindingList.ItemContainerGenerator.ContainerFromItem(bindingList.SelectedItem) as ListBoxItem;
                        Image pic = null;
                        if (status.HasPicUI == Visibility.Visible)
                        {
                            pic = ListBoxSet.FindElementImage(item, typeof(Image), "sPic");
                        }
                        else
                        {
                            pic = ListBoxSet.FindElementImage(item, typeof(Image), "rPic");
                        }
                        App.ImageCache = new ImageCache(pic.Source, status.id, 25);
                    }
                    // The status is handed over on StackRawStatus before navigating.
                    App.ViewModel.StackRawStatus.Push(status);
                    this.NavigationService.Navigate(new Uri("/Pages/StatusDetaiPage.xaml", UriKind.Relative));
                }
                bindingList.SelectedIndex = -1;
            }
        }

        private void _pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_vm != null)
            {
                // The selected PivotItem's Name tells the view model which API to call.
                _vm.InvokeAPI((_pivot.SelectedItem as PivotItem).Name);
            }
        }

        private void GestureListener_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            RawUser user = (sender as StackPanel).DataContext as RawUser;

            // The tapped user replaces the one on top, unless it is already there, so Back pops
            // this page's one user. Then the same page re-initialises for that user and returns to
            // the first pivot item.
            if (App.ViewModel.StackRawUser.Count == 0 || App.ViewModel.StackRawUser.Peek().id != user.id)
            {
                if (App.ViewModel.StackRawUser.Count > 0)
                    App.ViewModel.StackRawUser.Pop();
                App.ViewModel.StackRawUser.Push(user);
            }
            // The same view model is reset and initialised again rather than a new page being
            // opened.
            _vm.Reset();
            _vm.Init(App.ViewModel.StackRawUser.Peek(), this.statusList,
                        this.friendsList, this.followersList, progressBar);
            this._pivot.SelectedIndex = 0;

        }

        private void ImageButton_Click_1(object sender, RoutedEventArgs e)
        {
            InfoButton button = sender as InfoButton;
            _vm.AddorDelFriends(button.Info);
        }

        private void ImageBorwser_Click(object sender, RoutedEventArgs e)
        {
            // The button's first visual child is taken as the Image, and that image's DataContext
            // as the status.
            DependencyObject obj = VisualTreeHelper.GetChild(sender as DependencyObject, 0);
            Image pic = obj as Image;
            string min, mid, hr;
            RawStatus status = pic.DataContext as RawStatus;
            App.ImageCache = new ImageCache(pic.Source, status.id, 25);

            // The status's own picture addresses are used when it has a picture, and the retweet's
            // otherwise. For example, a plain retweet of a picture post sends the retweeted
            // thumbnail, middle and original addresses.
            if (status.HasPicUI == Visibility.Visible)
            {
                min = status.thumbnail_pic;
                mid = status.bmiddle_pic;
                hr = status.original_pic;
            }
            else
            {
                min = status.retweeted_status.thumbnail_pic;
                mid = status.retweeted_status.bmiddle_pic;
                hr = status.retweeted_status.original_pic;
            }

            // The three addresses go into the query as Min, Mid and HR, for example
            // ?Min=a&Mid=b&HR=c.
            string parameter = "/Pages/ImageBrowsePage.xaml?Min=" + min + "&Mid=" + mid + "&HR=" + hr;

            this.NavigationService.Navigate(new Uri(parameter, UriKind.Relative));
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

    }
}
