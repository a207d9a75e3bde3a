/*
 * Page listing the statuses of one channel. On forward navigation it takes the ChannelItem left in
 * PhoneApplicationService state and hands it, the list and the progress bar to its view model.
 * Taps hand data to other pages through shared app-wide state: statuses and users are pushed onto
 * App.ViewModel stacks, App.ImageCache holds the tapped picture, and the target page is then
 * opened. The back key disposes the view model and unloads the list before the default back
 * handling runs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using CaldeVia;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using dratania.Models;
using dratania.ViewModels;
using dratania.ViewModels.Behaviors.ListBoxSet;

namespace dratania.Pages
{
    public partial class ChannelDetailPage : PhoneApplicationPage
    {
        private ChannelDetailViewModel _vm;
        public ChannelDetailPage()
        {
            InitializeComponent();
            if (_vm == null)
            {
                _vm = new ChannelDetailViewModel();
            }
            DataContext = _vm;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // On Back the page instance and its view model are already set up. The "channel" key
            // was removed on the first visit, so reading it again would fail.
            if (e.NavigationMode != NavigationMode.Back)
            {
                ChannelItem channel = PhoneApplicationService.Current.State["channel"] as ChannelItem;
                // The entry is removed right after it is read, so each channel handed over is used
                // by one navigation only.
                PhoneApplicationService.Current.State.Remove("channel");

                ApplicationTitle.Text = channel.name;
                _vm.Init(channel, StatusList, progressBar);
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // The view model is disposed and the list unloaded before base handling, so both are
            // released while the page is still current.
            _vm.Dispose();

            StatusList.UnloadedOP();

            base.OnBackKeyPress(e);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's header text selects the action. A header that matches no case does
            // nothing.
            string header = (sender as Microsoft.Phone.Controls.MenuItem).Header.ToString();

            // The menu item's DataContext is the bound status. ContainerFromItem returns null when
            // no container exists for it, and then the click is ignored.
            ListBoxItem currentItem = StatusList.ItemContainerGenerator.ContainerFromItem((sender as Microsoft.Phone.Controls.MenuItem).DataContext) as ListBoxItem;
            if (currentItem != null)
            {
                RawStatus rawstatus = currentItem.Content as RawStatus;
                if (rawstatus != null)
                {
                    switch (header)
                    {
                        case "收藏": App.ViewModel.ContextMenu(header, rawstatus); break;
                        case "转发":
                            App.ViewModel.StackRawStatus.Push(rawstatus);
                            PhoneApplicationService.Current.State["commentNrepost"] = App.ViewModel.CommentNRepostTran;
                            this.NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=status&todo=repost", UriKind.Relative));
                            break;
                        case "评论":
                            App.ViewModel.StackRawStatus.Push(rawstatus);
                            PhoneApplicationService.Current.State["commentNrepost"] = App.ViewModel.CommentNRepostTran;
                            this.NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=status&todo=comment", UriKind.Relative));
                            break;
                        default: break;
                    }
                }
            }
        }

        private void ImageBrowse_Click(object sender, RoutedEventArgs e)
        {
            string thu, mid, ori;
            // The button's first visual child must be the Image, because its DataContext supplies
            // the RawStatus.
            System.Windows.DependencyObject visual = VisualTreeHelper.GetChild(sender as System.Windows.DependencyObject, 0);
            Image image = visual as Image;
            RawStatus raw = image.DataContext as RawStatus;

            // The thumbnail already on screen is cached under the status id, so the browse page
            // has an image to show at once.
            App.ImageCache = new ImageCache(image.Source, raw.id, 25);

            // A status with its own picture uses its URLs. Otherwise the picture belongs to the
            // retweeted status, and that status's URLs are used.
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

            // The thumbnail, middle and original URLs are passed as the Min, Mid and HR query
            // values.
            string link = "/Pages/ImageBrowsePage.xaml?Min=" + thu + "&Mid=" + mid + "&HR=" + ori;
            this.NavigationService.Navigate(new Uri(link, UriKind.Relative));
        }

        private void UserThumbnail_Click(object sender, RoutedEventArgs e)
        {
            IGetUser user;
            user = (sender as Control).DataContext as IGetUser;

            // A user is pushed only when the stack is empty or its top has a different id. If the
            // top id is 5 and user 5 is tapped again, nothing is pushed and the same top entry is
            // shown.
            if (App.ViewModel.StackRawUser.Count == 0 || App.ViewModel.StackRawUser.Peek().id != user.GetUser().id)
            {
                App.ViewModel.StackRawUser.Push(user.GetUser());
            }

            this.NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.Relative));
        }

        private void SensoryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 at the end raises this event again. The -1 check makes
            // that second call do nothing and lets the same item be tapped again.
            if (StatusList.SelectedIndex != -1)
            {
                RawStatus rawstatus = StatusList.SelectedValue as RawStatus;

                // The picture is cached only when the status or its retweet shows one. The image
                // is found by name: "sPic" for the status's own picture and "rPic" for the
                // retweeted one.
                if (rawstatus.HasPicUI == Visibility.Visible ||
                        (rawstatus.HasRetweetStatusUI == Visibility.Visible &&
                        rawstatus.retweeted_status.HasPicUI == Visibility.Visible))
                {
                    ListBoxItem item = StatusList.ItemContainerGenerator.ContainerFromItem(StatusList.SelectedItem) as ListBoxItem;
                    Image image = null;
                    if (rawstatus.HasPicUI == Visibility.Visible)
                    {
                        image = dratania.ViewModels.Behaviors.ListBoxSet.ListBoxSet.FindElementImage(item, typeof(Image), "sPic");
                    }
                    else
                    {
                        image = dratania.ViewModels.Behaviors.ListBoxSet.ListBoxSet.FindElementImage(item, typeof(Image), "rPic");

                    }
                    App.ImageCache = new ImageCache(image.Source, rawstatus.id, 25);
                }

                // Unlike users, statuses are pushed here without a duplicate check.
                App.ViewModel.StackRawStatus.Push(rawstatus);

                this.NavigationService.Navigate(new Uri("/Pages/StatusDetaiPage.xaml", UriKind.Relative));

                StatusList.SelectedIndex = -1;
            }
        }
    }
}
