/*
 * Code-behind for a pivot page of four lists (friends, followers, favorites, statuses), whose
 * loading, deleting and unfavoriting are done by a view model built in the constructor around the
 * list controls and progress bar. Changing the pivot item asks the view model to load the list
 * named by that item. Taps on statuses, avatars and images push the chosen item onto
 * App.ViewModel's shared stacks and then navigate to a detail page. On a back return, ids left in
 * PhoneApplicationService state remove deleted or unfavorited statuses, and the back key disposes
 * the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using dratania.ViewModels;
using System.Collections.Generic;
using System.Windows.Media;
using dratania.Models;
using dratania.ViewModels.Behaviors.ListBoxSet;
using System.ComponentModel;
using ImageTools.IO.Gif;
using ImageTools.IO;
using ImageTools;
using dratania.Models.NetWorker;

namespace dratania.Pages
{
    public partial class CurrentUser : PhoneApplicationPage
    {
        private CurrentUserViewModelcs _vm;
        /// <summary>
        /// Stays -1 until saveState stores the pivot index just before a navigation away.
        /// </summary>
        private int _pivotIndex = -1;
        #region 构造函数，事件响应函数等等,共皆方法
        public CurrentUser()
        {
            InitializeComponent();
            if (_vm == null)
            {
                // Runs after InitializeComponent, which creates friendsList, followersList,
                // statusList, favoritesList and progressBar; if it were moved above that call, the
                // view model would get nulls.
                _vm = new CurrentUserViewModelcs(friendsList, followersList, statusList,favoritesList, progressBar);
            }
            this.DataContext = _vm;
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri("\\Theme\\" + App.MyTheme.Name + "\\home_button_refresh.png", UriKind.Relative);
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = LanguageResource.refresh_title;
            this.ApplicationBar.BackgroundColor = App.MyTheme.AppBarBrush;
            // timelineMSG reaches the view model only on Loaded, so it is unset there during
            // construction and before the page has loaded.
            this.Loaded += Page_Loaded;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _vm.TimeLineMSG = timelineMSG;
        }
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Disposal happens only on the back key; navigating forward to a detail page keeps the
            // view model and its loaded lists for the return.
            _vm.Dispose();
            base.OnBackKeyPress(e);
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
          
            if (e.NavigationMode == NavigationMode.Back)
            {
                //从details重定向过来，传回来了被删除的消息的id,从TimeLineList里删除
                if (PhoneApplicationService.Current.State.Keys.Contains("delid"))
                {
                    // The detail page leaves a deleted status id under "delid"; the key is removed
                    // after use so a later return does not delete again.
                    string delid = PhoneApplicationService.Current.State["delid"] as string;
                    _vm.DeleteStatusFromList(delid);
                    PhoneApplicationService.Current.State.Remove("delid");
                }
                if (PhoneApplicationService.Current.State.Keys.Contains("cancelid"))
                {
                    string cancelid = PhoneApplicationService.Current.State["cancelid"] as string;
                    _vm.CancelFavoriteFromList(cancelid);
                    PhoneApplicationService.Current.State.Remove("cancelid");
                }
            }
            else
            {
                // The indexer throws KeyNotFoundException if Index is absent, so a non-back
                // arrival must carry it; an unlisted value leaves the pivot where it is.
                string index = this.NavigationContext.QueryString["Index"];
                switch (index)
                {
                    case "friends":
                        // Indexes 0 to 3 must match the XAML order of pivot items; setting a
                        // different SelectedIndex raises SelectionChanged, which loads that list.
                        _pivot.SelectedIndex = 0;
                        this.NavigationContext.QueryString["Index"] = string.Empty;
                        break;
                    case "followers":
                        _pivot.SelectedIndex = 1;
                        this.NavigationContext.QueryString["Index"] = string.Empty;
                        break;
                    case "favorite":
                        _pivot.SelectedIndex = 2;
                        this.NavigationContext.QueryString["Index"] = string.Empty;
                        break;
                    case "status":
                        _pivot.SelectedIndex = 3;
                        this.NavigationContext.QueryString["Index"] = string.Empty;
                        break;
                }
            }




        }
        #endregion
        private void _pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The PivotItem's Name is the key passed to the view model, so item names in XAML and
            // the keys InvokeAPI expects must stay in step.
            _vm.InvokeAPI((_pivot.SelectedItem as PivotItem).Name);
        }

        #region

        /// <summary>
        /// 处理状态栏里所有的SelectionChange，ListBox现在包括所有类型的Status
        /// 必须分开处理弹出消息列表的，sender转发和评论，DoubleTapHolding时的赞等行为
        /// DoubleTap mean good
        /// 一旦传过参数，会触发此处的tap事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StatusList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Shared by the status lists; resetting SelectedIndex to -1 at the end re-raises this
            // event, which the -1 check ignores, and lets the same item be tapped again.
            ListBox lsb = sender as ListBox;
            //lsb是ListBox
            if (lsb.SelectedIndex != -1)
            {
                RawStatus select_status = lsb.SelectedValue as RawStatus;
                // A picture counts if the status shows one or its retweeted status does; when both
                // do, the status's own picture sPic is used.
                if (select_status.HasPicUI == Visibility.Visible || (select_status.HasRetweetStatusUI == Visibility.Visible && select_status.retweeted_status.HasPicUI == Visibility.Visible))
                {
                    ListBoxItem lbi = lsb.ItemContainerGenerator.ContainerFromItem(lsb.SelectedItem) as ListBoxItem;
                    Image img = null;
                    if (select_status.HasPicUI == Visibility.Visible)
                    {
                        // sPic and rPic are found by element name inside the item's container, so
                        // they must match the names in the item template.
                        img = ListBoxSet.FindElementImage(lbi, typeof(Image), "sPic");
                    }
                    else
                    {
                        img = ListBoxSet.FindElementImage(lbi, typeof(Image), "rPic");
                    }
                    App.ImageCache = new ImageCache(img.Source, select_status.id, 25);
                }
                // Pushing before Navigate puts the status on top of the shared stack by the time
                // the detail page starts.
                App.ViewModel.StackRawStatus.Push(select_status);
                saveState(_pivot.SelectedIndex);
                // Only favoritesList adds the isfavo query flag; otherwise every list opens the
                // same detail page.
                if (lsb.Name == "favoritesList")
                {
                    this.NavigationService.Navigate(new Uri("/Pages/StatusDetaiPage.xaml?isfavo", UriKind.Relative));
                }
                else
                {
                    this.NavigationService.Navigate(new Uri("/Pages/StatusDetaiPage.xaml", UriKind.Relative));
                }
                lsb.SelectedIndex = -1;
            }

        }


        #endregion

        #region event handler
        #region for the whole ListBox:转发，评论，赞等操作的菜单
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            string tagString = ((sender as MenuItem).Tag).ToString();
            // Only favoritesList's held item is read, so this menu acts on that item whichever
            // control raised it; a tag matching no case does nothing.
            if (favoritesList.HoldAtItem != null)
            {
                RawStatus item = favoritesList.HoldAtItem as RawStatus;
                if (item != null)
                {
                    switch (tagString)
                    {
                        case "取消收藏"://取消收藏
                            _vm.RemoveFavorite(item);
                            return;
                        case "转发"://转发
                            App.ViewModel.StackRawStatus.Push(item);
                            PhoneApplicationService.Current.State["commentNrepost"] = _vm.CommentNRepostTran;
                            this.NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=status&todo=repost",UriKind.Relative));
                            return;
                        case "评论":
                            App.ViewModel.StackRawStatus.Push(item);
                            PhoneApplicationService.Current.State["commentNrepost"] = _vm.CommentNRepostTran;
                            this.NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=status&todo=comment", UriKind.Relative));//转发和评论合二为一
                            return;
                    }
                }
            }
        }
        #endregion

        #region click and navigate to user details helper functoin
        private void UserThumbnail_Click(object sender, RoutedEventArgs e)
        {
            IGetUser userData = ((sender as Control)).DataContext as IGetUser;
            // Pushes only when the stack is empty or its top is another user, so repeat taps add
            // no duplicates: top id 5 with tapped id 5 leaves the stack alone.
            if (App.ViewModel.StackRawUser.Count == 0 || App.ViewModel.StackRawUser.Peek().id != userData.GetUser().id)
            {
                App.ViewModel.StackRawUser.Push(userData.GetUser());
            }
            saveState(_pivot.SelectedIndex);
            this.NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.Relative));
        }
        #endregion

        #region click to watch image original,无法睿智的知道用户想看的是sFid_Pic还是rFid_Pic，从picUrls找不到，从picurl则属于原创图片,转发不管这些
        private void ImageBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The first visual child of the button is the image that was tapped
            var image = VisualTreeHelper.GetChild(sender as DependencyObject, 0) as Image;
            // The status's own picture URLs are used when it shows one, otherwise the retweeted
            // status's, in the same order of preference as StatusList_SelectionChanged.
            RawStatus status = image.DataContext as RawStatus;
            App.ImageCache = new ImageCache(image.Source, status.id, 25);
            string thumbnail;
            string medium;
            string highres;
            if (status.HasPicUI == Visibility.Visible)
            {
                thumbnail = status.thumbnail_pic;
                medium = status.bmiddle_pic;
                highres = status.original_pic;
            }
            else
            {
                thumbnail = status.retweeted_status.thumbnail_pic;
                medium = status.retweeted_status.bmiddle_pic;
                highres = status.retweeted_status.original_pic;
            }

            saveState(_pivot.SelectedIndex);
            // URLs go into the query as they are: thumbnail t, medium m and high-res h give
            // ImageBrowsePage.xaml?Min=t&Mid=m&HR=h.
            var uri = "/Pages/ImageBrowsePage.xaml?Min=" + thumbnail + "&Mid=" + medium + "&HR=" + highres;
            this.NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }
        #endregion

        #region statusText detail, user icon, name, verifytype  //点击头像进入个人主页
        private void GestureListener_Tap(object sender, GestureEventArgs e)
        {
            // Same push-if-new then navigate steps as UserThumbnail_Click, taking the user from
            // the tapped StackPanel's DataContext.
            IGetUser userdata = (sender as StackPanel).DataContext as IGetUser;
            if (App.ViewModel.StackRawUser.Count == 0 || App.ViewModel.StackRawUser.Peek().id != userdata.GetUser().id)
            {
                App.ViewModel.StackRawUser.Push(userdata.GetUser());
            }
            saveState(_pivot.SelectedIndex);
            this.NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.Relative));
        }
        #endregion

        #region to Userprofile
        private void to_UserProfile_Click(object sender, RoutedEventArgs e)
        {
            IGetUser userdata = (sender as Control).DataContext as IGetUser;
            if (App.ViewModel.StackRawUser.Count == 0 || App.ViewModel.StackRawUser.Peek().id != userdata.GetUser().id)
            {
                App.ViewModel.StackRawUser.Push(userdata.GetUser());
            }
            saveState(_pivot.SelectedIndex);
            this.NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.Relative));
        }
        #endregion
        #endregion

        #region helper method
        // 保存离开页面前的视图模型状态,仅仅保存页面
        private void saveState(int pivotIndex)
        {
            // Only the pivot index is recorded; list contents stay in the view model, which
            // forward navigation does not dispose.
            _pivotIndex = pivotIndex;
        } 
        #endregion
        #region DeleteStatus
        private void DeleteStatus_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the item held in statusList; when nothing is held, rs is null and is passed
            // on as such.
            RawStatus rs = statusList.HoldAtItem as RawStatus;
            _vm.Delete(rs);
        }
        #endregion
    }


}
