/*
 * Shows one status in detail, with its comments and reposts in a pivot, and sends the user on to
 * reply, repost, profile, image, search and share screens. The constructor creates the view model
 * and themes the application bar. On each forward navigation, OnNavigatedTo initialises the view
 * model with the page's lists, prompt, progress bar and the FavoriteOption callback, then fits the
 * menus to whether the status is the current user's and whether it carries a retweet. Other pages
 * get their input through the stacks in App.ViewModel: a status or user is pushed before
 * navigating, and a status is popped when this page is left by going back. Application-bar actions
 * are chosen by comparing labels with resource texts, so the labels also act as state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;



namespace dratania.Pages
{
    public partial class StatusDetaiPage : PhoneApplicationPage
    {
        /// <summary>
        /// Created in the constructor, initialised in OnNavigatedTo and
        /// repostList_SelectionChanged, and disposed and cleared when the page is left by going
        /// back.
        /// </summary>
        private dratania.ViewModels.StatusDetailViewModel _vm;

        public StatusDetaiPage()
        {
            InitializeComponent();

            if(_vm == null)
                _vm = new dratania.ViewModels.StatusDetailViewModel();
            // The application-bar buttons are addressed by index: 0 refresh, 1 favorite, 2 repost,
            // 3 comment. The labels set below are the values appbarButton_Click and
            // Favorite_appbar_Click compare against, so index order and resource texts must stay
            // in step.
            this.DataContext = _vm;
            
            //初始化图标
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_refresh.png", UriKind.RelativeOrAbsolute);
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = LanguageResource.refresh_title;
            (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\detail_button_comment.png", UriKind.RelativeOrAbsolute);
            (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).Text = LanguageResource.comment_title;
            (this.ApplicationBar.Buttons[2] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\detail_button_forward.png", UriKind.RelativeOrAbsolute);
            (this.ApplicationBar.Buttons[2] as ApplicationBarIconButton).Text = LanguageResource.repost_title;
            (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\detail_button_unfav.png", UriKind.RelativeOrAbsolute);
            (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = LanguageResource.favorites_title;
            this.ApplicationBar.BackgroundColor = App.MyTheme.AppBarBrush;
        }

        #region class_event_deal
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only a back navigation ends this page for good, so only then are the stack entry,
            // the view model and the image cache released. A forward navigation, for example to a
            // reply page, keeps everything for the return.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                // The count check keeps Pop from throwing when the stack is already empty.
                if (App.ViewModel.StackRawStatus.Count > 0)
                    App.ViewModel.StackRawStatus.Pop();
                //取消outofdate的call
                _vm.disposed();
                _vm = null;
                App.ImageCache = null;
                detailStatus.UnloadedClear();
            }
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Called after base.OnNavigatedTo, so the pivot takes focus each time the page is
            // shown, including on return.
            displayPivot.Focus();

            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                //由于返回时没有初始化所以backstack里的popout会报错，所以初始化要在非backstack情况下初始化
                //因为要用VM里的StatusDetail所以将VM初始化来得到statusDetail
                _vm.Init(commentList, repostList, MSGPrompt, progressBar, FavoriteOption);

                //如果不是我的微博就删除菜单里的删除按钮,下面的方法简直神属性， 可以改变ITEM的INDEX
                if (_vm.StatusDetail.user.id == Models.Account.Decode(App.Accounts.CurrentUser.Uid))
                {
                    (this.ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = LanguageResource.delete_title;
                    (this.ApplicationBar.MenuItems[1] as ApplicationBarMenuItem).Text = LanguageResource.sms_title;
                    (this.ApplicationBar.MenuItems[2] as ApplicationBarMenuItem).Text = LanguageResource.email_title;
                }
                else
                {
                    (this.ApplicationBar.MenuItems[1] as ApplicationBarMenuItem).Text = LanguageResource.sms_title;
                    (this.ApplicationBar.MenuItems[2] as ApplicationBarMenuItem).Text = LanguageResource.email_title;
                    // Removing entry 0 shifts sms and email to indexes 0 and 1.
                    // ApplicationBarMenuItem_Click dispatches by label, so the shift does not
                    // affect it.
                    this.ApplicationBar.MenuItems.RemoveAt(0);
                }
                detailStatus.AtClickToDo = SpecialTextOp;
                // A URI containing "isfavo" marks the status as favorited even when the status
                // data says otherwise. The constructor already set the unfavorited look, so only
                // the favorited case is handled here.
                if (_vm.StatusDetail.favorited || e.Uri.ToString().Contains("isfavo"))
                {
                    //初始化按钮为unfav
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\detail_button_fav.png", UriKind.RelativeOrAbsolute);
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = LanguageResource.cancel_favorite_title;
                }                
                if (_vm.StatusDetail.retweeted_status != null)
                {
                    // The retweeted status's display text is passed as the second part of the
                    // detail control's text.
                    detailStatus.InitStatusText(_vm.StatusDetail.text, _vm.StatusDetail.retweeted_status.TextUI);
                }
                else
                {
                    detailStatus.InitStatusText(_vm.StatusDetail.text, string.Empty);
                    //如果没有转发微博，去除菜单两项复制原微博和复制全文
                    statusMenu.Items.RemoveAt(0);
                    // After RemoveAt(0) the remaining items shift down one place, so RemoveAt(1)
                    // removes the item that was third in the original order. For example, items A,
                    // B, C become B, C, and then B.
                    statusMenu.Items.RemoveAt(1);
                }
            }
        }
        #endregion

        #region ui_event_deal
        /// <summary>
        /// The status is pushed before the switch so CommentNRepost can peek it as the status being
        /// answered. Dispatch goes by the button's label, compared with the resource texts the
        /// constructor sets.
        /// </summary>
        private void appbarButton_Click(object sender, EventArgs e)
        {
            // For any label other than refresh, the status pushed below stays on the stack while
            // the reply page is open. It comes off again only through the pops elsewhere in this
            // page.
            ApplicationBarIconButton iconbutton = sender as ApplicationBarIconButton;
            //保存当前微博
            App.ViewModel.StackRawStatus.Push(_vm.StatusDetail);
            switch (iconbutton.Text)
            {
                case string t when t == LanguageResource.comment_title:
                    {
                        (PhoneApplicationService.Current.State)["commentNrepost"] = _vm.CommentNRepostTran;
                        NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=status&todo=comment", UriKind.RelativeOrAbsolute));
                    }; break;
                case string t when t == LanguageResource.repost_title:
                    {
                        (PhoneApplicationService.Current.State)["commentNrepost"] = _vm.CommentNRepostTran;
                        NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=status&todo=repost", UriKind.RelativeOrAbsolute));
                    };break;
                case string t when t == LanguageResource.refresh_title:
                    {
                        // Refresh stays on this page, so the status pushed above is taken off again.
                        App.ViewModel.StackRawStatus.Pop();
                        _vm.RefreshCommentRepostCount();
                    } ;break;
            }
        }



        private void UserInfo_Button_Click(object sender, RoutedEventArgs e)
        {
            // The control's Tag decides whose profile to open. A comment or repost row gives its
            // author through its DataContext, while "StatusUser" takes the author of the status
            // shown.
            string todo = (sender as Control).Tag.ToString();
            Object addition = null;
            switch (todo)
            {
                case "comment":
                    {
                        addition = (sender as Control).DataContext as Models.Comment;
                        // When the row's DataContext is not a Comment, nothing is pushed and no
                        // navigation happens.
                        if (addition == null)
                            break;
                        App.ViewModel.StackRawUser.Push((addition as Models.Comment).User);
                        NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.RelativeOrAbsolute));
                    } break;
                case "repost":
                    {
                        addition = (sender as Control).DataContext as Models.RawStatus;
                        if (addition == null)
                            break;
                        App.ViewModel.StackRawUser.Push((addition as Models.RawStatus).user);
                        NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.RelativeOrAbsolute));
                    } break;                
                case "StatusUser":
                    {
                        //如果不是statusMenu.datacontext就会为空
                        Models.RawUser newtarget = _vm.StatusDetail.user;
                        // The user is pushed before navigating so UserDetailsPage can read it from
                        // the top of the stack.
                        App.ViewModel.StackRawUser.Push(newtarget);
                        NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.RelativeOrAbsolute));
                    } break;
            }
            
        }

        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // The name of the selected PivotItem tells the view model which list to load.
            _vm.InvokeAPI((displayPivot.SelectedItem as PivotItem).Name);
        }
        #endregion

        #region other_event_deal
        /// <summary>
        /// Passed to the view model in Init and called with the new favorite state. BeginInvoke
        /// moves the button change onto the UI thread, since the call can arrive from a background
        /// callback.
        /// </summary>
        private void FavoriteOption(bool favorite)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (favorite)
                {
                    //改变收藏按钮的text , 传到cancelID中（在详情页上同时这condition才成立
                   (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\detail_button_fav.png", UriKind.RelativeOrAbsolute);
                   (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = LanguageResource.cancel_favorite_title;
                    // Only when this page was opened with "isfavo" in its URI: favoriting again
                    // removes the "cancelid" entry stored on an earlier unfavorite, and the key
                    // check keeps Remove from running when nothing was stored.
                    if (NavigationService.Source.ToString().Contains("isfavo") && PhoneApplicationService.Current.State.Keys.Contains("cancelid"))
                        PhoneApplicationService.Current.State.Remove("cancelid");
                }
                else
                {
                    //改变收藏按钮的text , 传到cancelID中（在详情页上同时这condition才成立)
                   (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\detail_button_unfav.png", UriKind.RelativeOrAbsolute);
                   (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = LanguageResource.favorites_title;
                    // Unfavoriting a status opened this way records its id under "cancelid" in the
                    // application state, where it stays after this page is left.
                    if (NavigationService.Source.ToString().Contains("isfavo"))
                        PhoneApplicationService.Current.State["cancelid"] = _vm.StatusDetail.id;
                }
            });                
        }

        private void commentList_UserProfileImage_Click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Image img = sender as Image;
            // The image's DataContext is the page's view model itself, so the status is always the
            // one in detail, not a row from a list.
            Models.RawStatus status = (img.DataContext as dratania.ViewModels.StatusDetailViewModel).StatusDetail;

            Models.RawUser user = status.user;
            //随便保存一个user也没关系，因为如果现实userdetailspage的话，要么是前一张page是userdetail，要么是带有retweeted的微博，微博中是肯定带有user的
            App.ViewModel.StackRawUser.Push(user);
            NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private void commentList_ContentImage_Click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Image img = sender as Image;
            Models.RawStatus status = (img.DataContext as dratania.ViewModels.StatusDetailViewModel).StatusDetail;
            //先添加imagecache，不然分辨率不会变，只会是低分辨率显示
            App.ImageCache = new Models.ImageCache(img.Source, status.id, 25);
            string thumbnail, middle, original;
            //先储存内容图
            if(status.HasPicUI == Visibility.Visible)
            {
                thumbnail = status.thumbnail_pic;
                middle = status.bmiddle_pic;
                original = status.original_pic;
            }
            else
            {
                thumbnail = status.retweeted_status.thumbnail_pic;
                middle = status.retweeted_status.bmiddle_pic;
                original = status.retweeted_status.original_pic;
            }
            // The three picture addresses are joined into the query string as Min, Mid and HR
            // without escaping.
            String url = @"/Pages/ImageBrowsePage.xaml" + "?" + @"Min=" + thumbnail + "&" + @"Mid=" + middle + "&" + @"HR=" + original;
            NavigationService.Navigate(new Uri(url, UriKind.RelativeOrAbsolute));
        }

        private void SpecialTextOp(string text)
        {
            //text不会为空所以直接substring
            string sText = text.Trim();
            // The three checks are separate ifs, not else-ifs, so each prefix is tested in turn.
            // For "@someone" the empty user is created with the name "someone".
            if (sText.StartsWith("@"))
            {
                // Navigation is queued on the dispatcher instead of run inside the text control's
                // click handling.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    Models.RawUser newtarget = Models.RawUser.CreateEmptyUser(sText.Substring(1));
                    App.ViewModel.StackRawUser.Push(newtarget);
                    NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.RelativeOrAbsolute));
                });                
            }
            if (sText.StartsWith("http"))
            {
                Microsoft.Phone.Tasks.WebBrowserTask task = new Microsoft.Phone.Tasks.WebBrowserTask();
                // UriKind.Absolute requires a complete address; the text is used as it stands
                // after Trim.
                task.Uri = new Uri(sText, UriKind.Absolute);
                task.Show();
            }
            if(sText[0] == '#')
            {
                // The first and last characters are dropped, so "#topic#" becomes "topic" and is
                // used as the search key with Mode=2.
                sText = sText.Substring(1, sText.Length - 2);
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    NavigationService.Navigate(new Uri("/Pages/SearchPage.xaml?Mode=2&Qkey="+sText, UriKind.RelativeOrAbsolute));
                });
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //之所以不能从底层toggle: 如果有user图片显示的话，会影响RelativePosition
            object dataContext = (sender as Control).DataContext;
            // GetType() == typeof matches only the exact type, so a subclass of Comment or
            // RawStatus does nothing here.
            if (dataContext.GetType() == typeof(Models.Comment))
            {
                // The comment's status is pushed, not the comment, so the reply page finds a
                // status on top of the stack. The comment itself goes through CommentOB.
                App.ViewModel.StackRawStatus.Push((dataContext as Models.Comment).Status);
                _vm.CommentNRepostTran.CommentOB = dataContext as Models.Comment;
                (PhoneApplicationService.Current.State)["commentNrepost"] = _vm.CommentNRepostTran;
                NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=comment&todo=reply", UriKind.RelativeOrAbsolute));
            }
            if (dataContext.GetType() == typeof(Models.RawStatus))
            {
                // A repost row answers the repost itself, which becomes the top of the stack for
                // the comment page.
                App.ViewModel.StackRawStatus.Push((dataContext as Models.RawStatus));
                (PhoneApplicationService.Current.State)["commentNrepost"] = _vm.CommentNRepostTran;
                NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=status&todo=comment", UriKind.RelativeOrAbsolute));
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            string todo = (sender as MenuItem).Tag.ToString();
            switch (todo)
            {
                case "copyStatus":
                    {
                        // Copies only the status's own text, without the retweet.
                        Clipboard.SetText(_vm.StatusDetail.text);
                        break;
                    }
                case "copyAll":
                    {
                        // The two texts are joined with no separator. This entry and copyRetweeted
                        // read retweeted_status, and they are the items meant to be removed when
                        // there is no retweet.
                        Clipboard.SetText(_vm.StatusDetail.text + _vm.StatusDetail.retweeted_status.text);
                        break;
                    }
                case "copyRetweeted":
                    {
                        Clipboard.SetText(_vm.StatusDetail.retweeted_status.text);
                        break;
                    }
                case "deleteComment":
                    {
                        // HoldAtItem is the row under the last hold gesture; without one, nothing
                        // is deleted or copied.
                        if (commentList.HoldAtItem == null)
                            break;
                        _vm.DeleteComment((commentList.HoldAtItem as Models.Comment).Id);
                        break;
                    }
                case "copyComment":
                    {
                        if (commentList.HoldAtItem == null)
                            break;
                        Clipboard.SetText((commentList.HoldAtItem as Models.Comment).Text);
                        break;
                    }
                case "replyComment":
                    {
                        // Without a held item nothing is pushed, yet CommentOB is still set, to
                        // null, and the reply page is still opened.
                        if (commentList.HoldAtItem != null)
                            //在扇入CommentnRepost.xaml界面，stack.peek应该为status而不是comment
                            App.ViewModel.StackRawStatus.Push((commentList.HoldAtItem as Models.Comment).Status);
                        _vm.CommentNRepostTran.CommentOB = commentList.HoldAtItem as Models.Comment;
                        (PhoneApplicationService.Current.State)["commentNrepost"] = _vm.CommentNRepostTran;
                        NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=comment&todo=reply", UriKind.RelativeOrAbsolute));
                        break;
                    }
            }
        }

        private void commentList_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The comment menu is shown only when the hold landed on a Comment; on anything else
            // all three entries are collapsed.
            if (commentList.HoldAtItem is Models.Comment)
            {
                (commentMenu.Items[0] as MenuItem).Visibility = Visibility.Visible;
                (commentMenu.Items[1] as MenuItem).Visibility = Visibility.Visible;
                (commentMenu.Items[2] as MenuItem).Visibility = Visibility.Visible;
                //如果是我的微博 或者 是他人的微博
                if ((commentList.HoldAtItem as Models.Comment).User.id == Models.Account.Decode(App.Accounts.CurrentUser.Uid) || this.ApplicationBar.MenuItems.Count== 3)
                    (commentMenu.Items[0] as MenuItem).Visibility = Visibility.Visible;
                else
                    (commentMenu.Items[0] as MenuItem).Visibility = Visibility.Collapsed;
            }
            else
            {
                (commentMenu.Items[0] as MenuItem).Visibility = Visibility.Collapsed;
                (commentMenu.Items[1] as MenuItem).Visibility = Visibility.Collapsed;
                (commentMenu.Items[2] as MenuItem).Visibility = Visibility.Collapsed;
            }
        }

        
        private void Favorite_appbar_Click(object sender, EventArgs e)
        {
            ApplicationBarIconButton iconbutton = sender as ApplicationBarIconButton;
            // The label set by the constructor, OnNavigatedTo or FavoriteOption shows the current
            // state. With the favorites label the status is added; with any other label it is
            // removed.
            if (iconbutton.Text == LanguageResource.favorites_title)
            {
                _vm.FavoriteOP(true);
            }
            else
            {
                _vm.FavoriteOP(false);                
            }
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            string text = (sender as ApplicationBarMenuItem).Text;
            if (text == LanguageResource.delete_title)
            {
                // The action is passed to the view model and runs after the delete. It stores the
                // deleted id under "delid" for the previous page and goes back on the UI thread.
                Action toDo = () =>
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            PhoneApplicationService.Current.State["delid"] = _vm.StatusDetail.id;
                            NavigationService.GoBack();
                        });
                };
                _vm.DeleteThisStatus(toDo);
            }
            else if (text == LanguageResource.sms_title)
            {
                Microsoft.Phone.Tasks.SmsComposeTask task = new Microsoft.Phone.Tasks.SmsComposeTask();
                // The retweeted text is appended only when the retweet area is not collapsed, with
                // no separator between the two texts.
                task.Body = _vm.StatusDetail.text + (_vm.StatusDetail.HasRetweetStatusUI == Visibility.Collapsed ? "" : _vm.StatusDetail.retweeted_status.text);
                task.Show();
            }
            else if (text == LanguageResource.email_title)
            {
                Microsoft.Phone.Tasks.EmailComposeTask task = new Microsoft.Phone.Tasks.EmailComposeTask();
                // Uses a fixed subject and the same body as the SMS share.
                task.Subject = "微博分享 来自Lumo WindowsPhone";
                task.Body = _vm.StatusDetail.text + (_vm.StatusDetail.HasRetweetStatusUI == Visibility.Collapsed ? "" : _vm.StatusDetail.retweeted_status.text);
                task.Show();
            }
        }

        private void repostList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 at the end fires this handler again; this check ends
            // that second call at once.
            if (repostList.SelectedIndex != -1)
            {
                Models.RawStatus RStatus = (repostList.SelectedValue as Models.RawStatus);

                //删除stack原有statu
                if (App.ViewModel.StackRawStatus.Count > 0)
                    App.ViewModel.StackRawStatus.Pop();
                //更新
                App.ViewModel.StackRawStatus.Push(RStatus);
                // Switching back to the first pivot item shows the new status's comments.
                displayPivot.SelectedIndex = 0;
                //由于返回时没有初始化所以backstack里的popout会报错，所以初始化要在非backstack情况下初始化
                //因为要用VM里的StatusDetail所以将VM初始化来得到statusDetail
                _vm.Init(commentList, repostList, MSGPrompt, progressBar, FavoriteOption);

                //出了第一条微博（第一条微博可以被用EditBar删掉），其余皆为别人转发的微博
                if (_vm.StatusDetail.user.id == Models.Account.Decode(App.Accounts.CurrentUser.Uid))
                    (this.ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = LanguageResource.delete_title;
                else
                    this.ApplicationBar.IsMenuEnabled = false;
                detailStatus.AtClickToDo = SpecialTextOp;
                // Both states are set explicitly here, because the button may still show the
                // previous status's favorite state.
                if (_vm.StatusDetail.favorited)
                {
                    //初始化按钮为unfav
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\detail_button_fav.png", UriKind.RelativeOrAbsolute);
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = LanguageResource.cancel_favorite_title;
                }
                else
                {
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\detail_button_unfav.png", UriKind.RelativeOrAbsolute);
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = LanguageResource.favorites_title;
                }
                if (_vm.StatusDetail.retweeted_status != null)
                {
                    detailStatus.InitStatusText(_vm.StatusDetail.text, _vm.StatusDetail.retweeted_status.TextUI);
                }
                else
                {
                    detailStatus.InitStatusText(_vm.StatusDetail.text, string.Empty);
                    //如果没有转发微博，去除菜单两项复制原微博和复制全文
                    statusMenu.Items.RemoveAt(0);
                    statusMenu.Items.RemoveAt(1);
                }
                // Clearing the selection lets the same repost be chosen again later.
                repostList.SelectedIndex = -1; 
            }
        }
        #endregion
    }
}
