/*
 * Search page whose behaviour depends on the integer "Mode" query value, which the view model
 * turns into Common, Topic or Mention. In Common and Topic modes it lists statuses and users and
 * opens their detail pages through the App.ViewModel stacks. In Mention mode, choosing a user
 * stores it in PhoneApplicationService state. The page then returns to a compose page or opens the
 * direct message page. Mode 2 hides the search box, drops the second pivot item and searches at
 * once with the "Qkey" query value. One selection handler serves several lists and tells them
 * apart by control Name.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using dratania.ViewModels;
using dratania.ViewModels.Behaviors.ListBoxSet;
using dratania.Models;
using CaldeVia;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace dratania.Pages
{
    public partial class SearchPage : PhoneApplicationPage
    {
        private SearchViewModel _vm;
        /// <summary>
        /// True when the page was reached through Back navigation. Page_Loaded uses it to avoid
        /// refocusing the search box in Mention mode after returning.
        /// </summary>
        private bool _isBack = false;

        public SearchPage()
        {
            InitializeComponent();
            if (_vm == null)
            {
                _vm = new SearchViewModel();
            }
            DataContext = _vm;

            this.Loaded += new RoutedEventHandler(Page_Loaded);
        }

        /// <summary>
        /// In Common mode the box always gets focus. In Mention mode it gets focus only on a fresh
        /// visit, as recorded by _isBack in OnNavigatedTo.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_vm.Mode == SearchViewModel.SearchMode.Common || 
                (_vm.Mode == SearchViewModel.SearchMode.Mention && !_isBack))
                tbSearch.Focus();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Missing "Mode" makes the QueryString indexer throw. A value of "2" parses to 2.
            int mode = NavigationContext.QueryString["Mode"].ToInt32();
            if (mode == 2)
            {
                searchBox.Visibility = Visibility.Collapsed;
                // With the search box collapsed, the pivot margin is zeroed so the pivot takes the
                // freed space.
                this.pivot.Margin = new Thickness(0, 0, 0, 0);
            }
            // InitState runs on every navigation, including Back, before Mode is read below.
            _vm.InitState(mode, StatusList, UserList, progressBar);
            _isBack = e.NavigationMode == NavigationMode.Back;

            if (_vm.Mode == SearchViewModel.SearchMode.Common || _vm.Mode == SearchViewModel.SearchMode.Topic)
                if (e.NavigationMode != NavigationMode.Back)
                {
                    _isBack = false;
                    if (mode == 2)
                    {
                        // Removing index 1 leaves only the first pivot item. This branch runs only
                        // on forward navigation, and the Qkey text is shown, used as the title and
                        // searched on pivot index 0.
                        this.pivot.Items.RemoveAt(1);
                        string key = NavigationContext.QueryString["Qkey"].ToString();
                        tbSearch.Text = key;
                        _vm.Title1 = key;
                        _vm.Search(0, key, false);
                    }
                }
                else
                {
                    _isBack = true;
                }
        }

        private void to_UserProfile_Click(object sender, RoutedEventArgs e)
        {
            IGetUser user;
            user = (sender as Control).DataContext as IGetUser;

            if (App.ViewModel.StackRawUser.Count == 0 || App.ViewModel.StackRawUser.Peek().id != user.GetUser().id)
            {
                App.ViewModel.StackRawUser.Push(user.GetUser());
            }

            this.NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.Relative));
        }

        private void ImageBrowse_Click(object sender, RoutedEventArgs e)
        {
            string thu, mid, ori;
            System.Windows.DependencyObject visual = VisualTreeHelper.GetChild(sender as System.Windows.DependencyObject, 0);
            Image image = visual as Image;
            RawStatus raw = image.DataContext as RawStatus;

            App.ImageCache = new ImageCache(image.Source, raw.id, 25);

            if (raw.HasPicUI == Visibility.Visible)
            {
                thu = raw.thumbnail_pic;
                mid = raw.bmiddle_pic;
                ori = raw.original_pic;
            }
            else
            {
                thu = raw.retweeted_status.thumbnail_pic;
                mid = raw.retweeted_status.bmiddle_pic;
                ori = raw.retweeted_status.original_pic;
            }

            string link = "/Pages/ImageBrowsePage.xaml?Min=" + thu + "&Mid=" + mid + "&HR=" + ori;
            this.NavigationService.Navigate(new Uri(link, UriKind.Relative));
        }

        /// <summary>
        /// Shared by several lists. Each is identified by Name ("UserList", "searchList",
        /// "MentionedList"), and pivot SelectedIndex chooses between status and user handling.
        /// </summary>
        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox current = sender as ListBox;
            string currentName = current.Name;

            if (current.SelectedIndex != -1)
            {
                if (_vm.Mode == SearchViewModel.SearchMode.Mention)
                {
                    if (currentName == "UserList")
                    {
                        RawUser user = current.SelectedValue as RawUser;
                        if (user != null)
                        {
                            // The selected RawUser is reduced to a SimpleUser, stored under "user"
                            // for the page that receives it, and saved as mentioned.
                            SimpleUser suser = user.GetSimpleUser();

                            PhoneApplicationService.Current.State["user"] = suser;
                            _vm.SaveMentioned(suser);
                        }
                    }
                    else if (currentName == "searchList")
                    {
                        SimpleUser suser = current.SelectedValue as SimpleUser;
                        PhoneApplicationService.Current.State["user"] = suser;
                        _vm.SaveMentioned(suser);
                    }
                    else if (currentName == "MentionedList")
                    {
                        // A choice from MentionedList is only stored for the receiving page, not
                        // saved again.
                        SimpleUser suser = current.SelectedValue as SimpleUser;
                        PhoneApplicationService.Current.State["user"] = suser;
                    }

                    // BackStack.First() is the most recent entry. Coming from NewStatusPage or
                    // CommentNRepost, the page goes back so that page can read "user". Any other
                    // origin opens DirectMessagePage.
                    string preEntry = this.NavigationService.BackStack.First().Source.ToString();
                    if (preEntry.Contains("/Pages/NewStatusPage.xaml") ||
                        preEntry.Contains("/Pages/CommentNRepost.xaml"))
                    {
                        this.NavigationService.GoBack();
                    }
                    else
                    {
                        this.NavigationService.Navigate(new Uri("/Pages/DirectMessagePage.xaml", UriKind.Relative));
                    }
                }
                else
                {
                    // Pivot index 0 holds statuses in Common mode. The image is cached the same
                    // way as on the channel page, and the push is guarded so the same status id is
                    // not stacked twice.
                    if (_vm.Mode == SearchViewModel.SearchMode.Common && pivot.SelectedIndex == 0)
                    {
                        IGetStatus status = current.SelectedValue as IGetStatus;
                        if (status.GetStatus().HasPicUI == Visibility.Visible ||
                            (status.GetStatus().HasRetweetStatusUI == Visibility.Visible &&
                            status.GetStatus().retweeted_status.HasPicUI == Visibility.Visible))
                        {
                            ListBoxItem item = current.ItemContainerGenerator.ContainerFromItem(current.SelectedItem) as ListBoxItem;
                            Image image = null;
                            if (status.GetStatus().HasPicUI == Visibility.Visible)
                            {
                                image = ListBoxSet.FindElementImage(item, typeof(Image), "sPic");
                            }
                            else
                            {
                                image = ListBoxSet.FindElementImage(item, typeof(Image), "rPic");
                            }
                            App.ImageCache = new ImageCache(image.Source, status.GetStatus().id, 25);
                        }

                        if (App.ViewModel.StackRawStatus.Count == 0 || App.ViewModel.StackRawStatus.Peek().id != status.GetStatus().id)
                        {
                            App.ViewModel.StackRawStatus.Push(status.GetStatus());
                        }

                        this.NavigationService.Navigate(new Uri("/Pages/StatusDetaiPage.xaml", UriKind.Relative));
                    }

                    // Pivot index 1 holds users. A user is pushed only if the top of the stack has
                    // a different id.
                    if (_vm.Mode == SearchViewModel.SearchMode.Common && pivot.SelectedIndex == 1)
                    {
                        IGetUser user = current.SelectedValue as IGetUser;

                        if (App.ViewModel.StackRawUser.Count == 0 || App.ViewModel.StackRawUser.Peek().id != user.GetUser().id)
                        {
                            App.ViewModel.StackRawUser.Push(user.GetUser());
                        }

                        this.NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.Relative));
                    }
                }
                // Clearing the selection lets the same row be picked again. The re-raised event is
                // ignored by the -1 check above.
                current.SelectedIndex = -1;
            }
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string key = (sender as TextBox).Text;
            // Only Enter with non-empty text searches, on the current pivot index with true as the
            // third argument. Focus then moves to the pivot, away from the text box.
            if (key != null && key != "" && e.Key == System.Windows.Input.Key.Enter)
            {
                _vm.Search(pivot.SelectedIndex, key, true);
                pivot.Focus();
            }
        }

        private void pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching pivot items reruns the search for the new index with the current text,
            // passing false.
            _vm.Search(pivot.SelectedIndex, tbSearch.Text, false);
        }

        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // In Mention mode the page swaps between the suggestion list and the pivot as the text
            // goes non-empty or empty. The visibility checks make each swap happen only on that
            // transition. Typing "a" into an empty box shows searchList and hides the pivot, and
            // deleting it reverses the swap.
            if (tbSearch.Text.Length > 0 && searchList.Visibility == Visibility.Collapsed && _vm.Mode == SearchViewModel.SearchMode.Mention)
            {
                searchList.Visibility = Visibility.Visible;
                pivot.Visibility = Visibility.Collapsed;
            }

            if (tbSearch.Text.Length == 0 && searchList.Visibility == Visibility.Visible  && _vm.Mode == SearchViewModel.SearchMode.Mention)
            {
                searchList.Visibility = Visibility.Collapsed;
                pivot.Visibility = Visibility.Visible;
            }

            // Every text change in Mention mode refreshes the suggestions through SeachPinYin.
            if (_vm.Mode == SearchViewModel.SearchMode.Mention)
                _vm.SeachPinYin(tbSearch.Text);
        }
    }
}
