/*
 * Runs the app's main pivot page. On load it hands its named lists, unread badges, message banner
 * and progress bar to the shared App.ViewModel. After that it turns taps, pivot swipes, list
 * selections and back-key presses into view-model calls and page navigations. The application bar
 * is rebuilt on pivot changes and message sub-tab switches, and its button count records which
 * layout is showing: four on the timeline, one for refresh only, two for direct messages.
 * TimeLineList.IsHitTestVisible doubles as the "group popup closed" flag that several handlers
 * read and restore. Items for other pages travel through the view model's StackRawStatus and
 * StackRawUser stacks or PhoneApplicationService state, pushed just before navigating.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CaldeVia;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using dratania.Models;
using dratania.ViewModels;
using dratania.Pages;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using System.Collections.ObjectModel;
using dratania.ViewModels.Behaviors.ListBoxSet;
using Microsoft.Phone.Shell;
namespace dratania
{
    public partial class MainPage : PhoneApplicationPage, IGlobalMessage
    {
        // 构造函数
        public MainPage()
        {
            // This must run first, because the named elements and the application bar that the
            // rest of the constructor edits come from the XAML.
            InitializeComponent();
            // Every pivot item binds to the one shared App.ViewModel instance, the same object
            // other pages push to and read from.
            this.DataContext = App.ViewModel;
            // Loaded, not the constructor, passes the named controls to the view model; see
            // MainPage_Loaded.
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
            // The back key is intercepted. It closes the group popup, returns to the first pivot
            // item, or asks before leaving.
            this.BackKeyPress += new EventHandler<System.ComponentModel.CancelEventArgs>(MainPage_BackKeyPress);

            Microsoft.Phone.Shell.SystemTray.SetForegroundColor(this, App.MyTheme.SystemTrayColor);
            // The bar is relabelled only when it holds exactly four buttons. Icons come from the
            // current theme's folder, so a theme named X yields \Theme\X\home_button_refresh.png.
            // The order is refresh, group, new post, camera, the same order Pivot_SelectionChanged
            // uses when it rebuilds this layout.
            if (this.ApplicationBar.Buttons.Count == 4)
            {
                (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_refresh.png", UriKind.Relative);
                (ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = LanguageResource.refresh_title;
                (ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_group.png", UriKind.Relative);
                (ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = LanguageResource.groups_title;
                (ApplicationBar.Buttons[2] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_newweibo.png", UriKind.Relative);
                (ApplicationBar.Buttons[2] as ApplicationBarIconButton).Text = LanguageResource.newweibo_title;
                (ApplicationBar.Buttons[3] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_camera.png", UriKind.Relative);
                (ApplicationBar.Buttons[3] as ApplicationBarIconButton).Text = LanguageResource.camera_title;
                //--------------------------------------------------------------------------------------------
                ApplicationBarMenuItem SearchMenuItem = new ApplicationBarMenuItem(LanguageResource.search_title);
                // All five menu items share one handler, which tells them apart by comparing each
                // item's Text with these same LanguageResource titles. The titles must therefore
                // stay distinct from each other.
                SearchMenuItem.Click += new EventHandler(ApplicationBarMenuItem_Click);
                ApplicationBarMenuItem DraftMenuItem = new ApplicationBarMenuItem(LanguageResource.draft_title);
                DraftMenuItem.Click += new EventHandler(ApplicationBarMenuItem_Click);
                ApplicationBarMenuItem AccountMenuItem = new ApplicationBarMenuItem(LanguageResource.account_title);
                AccountMenuItem.Click += new EventHandler(ApplicationBarMenuItem_Click);
                ApplicationBarMenuItem FeedbackItem = new ApplicationBarMenuItem(LanguageResource.feedback_title);
                FeedbackItem.Click += new EventHandler(ApplicationBarMenuItem_Click);
                ApplicationBarMenuItem SettingMenuItem = new ApplicationBarMenuItem(LanguageResource.setting_title);
                SettingMenuItem.Click += new EventHandler(ApplicationBarMenuItem_Click);
                // The menu items are added only here. Later handlers turn IsMenuEnabled on or off
                // but never rebuild the menu.
                this.ApplicationBar.MenuItems.Add(SearchMenuItem);
                this.ApplicationBar.MenuItems.Add(DraftMenuItem);
                this.ApplicationBar.MenuItems.Add(AccountMenuItem);
                this.ApplicationBar.MenuItems.Add(FeedbackItem);
                this.ApplicationBar.MenuItems.Add(SettingMenuItem);
            }
            // The theme's bar colour is applied whether or not the buttons were relabelled above.
            ApplicationBar.BackgroundColor = App.MyTheme.AppBarBrush;
        }

        #region 覆盖方法

        /// <summary>
        /// Hands the page's named controls to the view model so that its later calls, such as
        /// InvokeMessageUnitAPI or RefreshTimeLine, can work on them. Loaded can fire more than
        /// once, and each time these references are simply assigned again. The progress bar is
        /// stored as a property and also passed to SetProgressBar.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            App.ViewModel.LB_FriendTimeLine = TimeLineList;
            App.ViewModel.LB_CommentList = CommentList;
            App.ViewModel.LB_MentionMeList = MentionList;
            App.ViewModel.TimeLineMSG = timelineMSG;
            App.ViewModel.LB_DirectList = DirectList;
            App.ViewModel.MentionUnreadCount = mentionUnreadCount;
            App.ViewModel.CmtUnreadCount = cmtUnreadCount;
            App.ViewModel.DmUnreadCount = dmUnreadCount;
            App.ViewModel.ProgressBar = progressBar;
            App.ViewModel.SetProgressBar(progressBar);
        }
        /// <summary>
        /// A back navigation returns early, so no sub-tab reset happens. The only request on that
        /// path is a forced direct-message refresh. Any other navigation into the page resets the
        /// message sub-tab to mentions unless mentions are already showing.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            //当NavigationMode是Back的情况，说明是在别的页面返回到MainPage;所以不需要请求
            if (e.NavigationMode == NavigationMode.Back)
            {
                // 如果是从directpage返回的，则需要altindex == 1的时候返加，否则会一直请求api直到目前当前页面为direct
                if (_pivot.SelectedIndex == 1 && App.ViewModel.ShowDirctMSG == Visibility.Visible)
                {
                    App.ViewModel.InvokeMessageUnitAPI("direct", true);
                }
                // Returning here keeps whichever message sub-tab was showing before the user left.
                return;
            }
            //如果只是日常的返回，则之后的代码也不执行,UIChange也不执行
            if (!(App.ViewModel.ShowMentions == Visibility.Visible))
            {
                // These are the same steps as AtMe_Click, minus the application bar change: slide
                // the marker to the mention position, then switch flags and request mentions.
                MSGMarkAnimation.Stop();
                // The storyboard's first child moves the sub-tab marker. Setting From to the
                // previous To makes it slide from where it last stopped. The handlers use 0 for
                // mentions, 60 for comments and 120 for direct messages.
                DoubleAnimation da = (MSGMarkAnimation.Children)[0] as DoubleAnimation;
                da.From = da.To;
                da.To = 0;
               
                    // The flag changes and the request are queued on the dispatcher. They run
                    // after this method returns, so after MSGMarkAnimation.Begin has already
                    // started.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        App.ViewModel.ShowMentions = Visibility.Visible;
                        App.ViewModel.ShowComments = Visibility.Collapsed;
                        App.ViewModel.ShowDirctMSG = Visibility.Collapsed;

                        App.ViewModel.InvokeMessageUnitAPI("mention", false);
                    });
                MSGMarkAnimation.Begin();
            }
        }

        private void MainPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When the timeline list accepts hits, the group popup is closed, and the back key
            // works on pages and tabs. Otherwise it only closes the popup.
            if (TimeLineList.IsHitTestVisible)
            {
                // 清除堆栈
                int count = NavigationService.BackStack.Count();
                // The count is read once before the loop because RemoveBackEntry shrinks BackStack
                // on each call. After this loop, every earlier page is gone from the stack,
                // whether or not the app then exits.
                for (int i = 0; i < count; i++)
                {
                    NavigationService.RemoveBackEntry();
                }
                // Any exception thrown while switching tabs or showing the dialog cancels the back
                // press, so the app stays open.
                try
                {
                    //不在主面板的话就到主面板上
                    if (_pivot.SelectedIndex != 0)
                    {
                        // On any pivot item other than the first, back moves to the first item
                        // instead of leaving. Only on item 0 is the user asked, and the app exits
                        // only when OK is chosen.
                        _pivot.SelectedIndex = 0;
                        e.Cancel = true;
                    }
                    else if (MessageBox.Show("确定要退出吗?", "Elnonix 微博客户端", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                }
                catch
                {
                    e.Cancel = true;
                }
            }
            else
            {
                // Both storyboards are stopped, and the list is made hit-testable again without
                // playing the down animation. The back press is consumed, so the page stays.
                GroupPopupAnimation_Up.Stop();
                GroupPopupAnimation_Down.Stop();
                TimeLineList.IsHitTestVisible = true;
                e.Cancel = true;
            }
        }

        #endregion
        #region 提示按钮触发事件
        /// <summary>
        /// 点击@我时,动画开始,动画结束时切换将Altmentions的Visibility为Visible,
        /// 同时其他Visibility为collapse;另外需要向服务器请求当前AltData
        /// </summary>
        private void AtMe_Click(object sender, RoutedEventArgs e)
        {
            MSGMarkAnimation.Stop();
            // The marker animates to 0, the mention position. It starts from wherever the previous
            // tab switch left it.
            DoubleAnimation da = (MSGMarkAnimation.Children)[0] as DoubleAnimation;
            da.From = da.To;
            da.To = 0;

                // SetAppBarInMessage is called after the three flags are set because it reads
                // ShowDirctMSG to choose the bar layout. Calling it earlier would build the bar
                // for the previous sub-tab.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    App.ViewModel.ShowMentions = Visibility.Visible;
                    App.ViewModel.ShowComments = Visibility.Collapsed;
                    App.ViewModel.ShowDirctMSG = Visibility.Collapsed;
                    //更改菜单
                    SetAppBarInMessage();
                    // Tab taps pass false as the second argument. The refresh button and back
                    // navigation pass true for the same sub-list.
                    App.ViewModel.InvokeMessageUnitAPI("mention", false);
                  
                });
            MSGMarkAnimation.Begin();
        }
        private void CommentsMe_Click(object sender, RoutedEventArgs e)
        {
            MSGMarkAnimation.Stop();
            DoubleAnimation da = (MSGMarkAnimation.Children)[0] as DoubleAnimation;
            da.From = da.To;
            // 60 is the comment marker offset, between mentions at 0 and direct messages at 120.
            da.To = 60;

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    App.ViewModel.ShowMentions = Visibility.Collapsed;
                    App.ViewModel.ShowComments = Visibility.Visible;
                    App.ViewModel.ShowDirctMSG = Visibility.Collapsed;
                //更改菜单
                SetAppBarInMessage();
                    App.ViewModel.InvokeMessageUnitAPI("comment", false);
                });
            MSGMarkAnimation.Begin();
        }
        private void DirectMe_Click(object sender, RoutedEventArgs e)
        {
            MSGMarkAnimation.Stop();
            DoubleAnimation da = (MSGMarkAnimation.Children)[0] as DoubleAnimation;
            da.From = da.To;
            // 120 is the direct-message marker offset, the rightmost of the three sub-tab
            // positions.
            da.To = 120;

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    App.ViewModel.ShowMentions = Visibility.Collapsed;
                    App.ViewModel.ShowComments = Visibility.Collapsed;
                    App.ViewModel.ShowDirctMSG = Visibility.Visible;
                //更改菜单
                SetAppBarInMessage();
                    App.ViewModel.InvokeMessageUnitAPI("direct", false);
                });
            MSGMarkAnimation.Begin();
        }
        #endregion
        #region 微博主页面
        /// <summary>
        /// Rebuilds the application bar for the newly selected pivot item and closes the group
        /// popup if it is open. It then asks the view model to load data for that item, using the
        /// PivotItem's name.
        /// </summary>
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //切换AppBar.
            int index = (sender as Pivot).SelectedIndex;
            switch (index)
            {
                case 0:
                    

                    // The timeline layout is rebuilt only when fewer than three buttons are
                    // present, meaning after the one- or two-button message or profile bar. The
                    // four-button bar from the constructor is kept as it is. Rebuilt buttons get
                    // their Click handlers attached here.
                    if (ApplicationBar.Buttons.Count < 3)
                    {
                        ApplicationBar.Buttons.Clear();
                        ApplicationBarIconButton refresh = new ApplicationBarIconButton();
                        refresh.Text = LanguageResource.refresh_title;
                        refresh.IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_refresh.png", UriKind.Relative);
                        refresh.Click += new EventHandler(ReFreshStatus_Click);
                        ApplicationBarIconButton newweibo = new ApplicationBarIconButton();
                        newweibo.Text = LanguageResource.newweibo_title;
                        newweibo.Click += new EventHandler(NewStatus_Click);
                        newweibo.IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_newweibo.png", UriKind.Relative);
                        ApplicationBarIconButton Group = new ApplicationBarIconButton();
                        Group.Text = LanguageResource.groups_title;
                        Group.IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_group.png", UriKind.Relative);
                        Group.Click += new EventHandler(Group_Click);
                        ApplicationBarIconButton TakePic = new ApplicationBarIconButton();
                        TakePic.Text = LanguageResource.camera_title;
                        TakePic.IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_camera.png", UriKind.Relative);
                        TakePic.Click += new EventHandler(TakePicStatus_Click);

                        ApplicationBar.Buttons.Add(refresh);
                        ApplicationBar.Buttons.Add(Group);
                        ApplicationBar.Buttons.Add(newweibo);
                        ApplicationBar.Buttons.Add(TakePic);

                        ApplicationBar.Mode = ApplicationBarMode.Default;
                        ApplicationBar.IsMenuEnabled = true;
                    }
                    ApplicationBar.IsVisible = true;
                    break;
                // On the message item, the layout depends on which sub-list is visible; see
                // SetAppBarInMessage.
                case 1:
                    SetAppBarInMessage();
                    break;
                case 2:
                // Items 2 and 3 share the minimized refresh-only bar. A bar that already has one
                // button is left alone. In ReFreshStatus_Click, refresh on item 2 requests
                // getMyInfo and on item 3 does nothing.
                case 3:
                    ApplicationBar.IsVisible = true;
                    ////由messageAbar转化为普通appbar
                    if (ApplicationBar.Buttons.Count > 1)
                    {
                        ApplicationBar.Buttons.Clear();
                        ApplicationBarIconButton refresh = new ApplicationBarIconButton();
                        refresh.Text = LanguageResource.refresh_title;
                        refresh.IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_refresh.png", UriKind.Relative);
                        refresh.Click += new EventHandler(ReFreshStatus_Click);
                        ApplicationBar.Buttons.Add(refresh);

                        ApplicationBar.IsVisible = true;
                        ApplicationBar.IsMenuEnabled = false;
                        ApplicationBar.Mode = ApplicationBarMode.Minimized;
                    }
                    break;
                default:
                    break;
            }
            //调用动画,并置listboxt阿静
                if (!TimeLineList.IsHitTestVisible)
                {

                    // Leaving any pivot item while the group popup is open closes it and plays the
                    // down animation.
                    TimeLineList.IsHitTestVisible = true;
                    GroupPopupAnimation_Up.Stop();
                    GroupPopupAnimation_Down.Stop();
                    GroupPopupAnimation_Down.Begin();
                }


                // The selected PivotItem's x:Name is the request key, so renaming a PivotItem in
                // XAML changes the string InvokeAPI receives.
                App.ViewModel.InvokeAPI((((sender as Pivot).SelectedItem as PivotItem).Name));
        }

        /// <summary>
        /// Shared by lists that hold RawStatus or Comment items. A Comment resolves to the status
        /// it belongs to, so both kinds open that status's detail page.
        /// </summary>
        private void TimeLineList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listbox = sender as ListBox;
            // Resetting SelectedIndex to -1 at the end raises this event again. This check makes
            // that second call do nothing, and the reset lets the same item be tapped again later.
            if (listbox.SelectedIndex != -1)
            {
                //判断那个是选择的
                var tmp_item = listbox.SelectedValue;
                RawStatus tmp_status = null;
                Comment tmp_comment = null;
                if (tmp_item is RawStatus)
                    tmp_status = tmp_item as RawStatus;
                if (tmp_item is Comment)
                {
                    tmp_comment = tmp_item as Comment;
                    tmp_status = tmp_comment.Status;
                }
                //如果是，则获取缓存的id来判断将要跳转的页面包含的图片是否已经缓存。
                if (tmp_status.HasPicUI == Visibility.Visible || (tmp_status.HasRetweetStatusUI == Visibility.Visible && tmp_status.retweeted_status.HasPicUI == Visibility.Visible))
                {
                    //获取列表当前内容中已缓存的图片
                    ListBoxItem lbItem = listbox.ItemContainerGenerator.ContainerFromItem(listbox.SelectedItem) as ListBoxItem;
                    //通过tmp_status判断该图片的容器（小图，原图）
                    Image tmp_pic = null;
                    // The status's own picture is looked up in the item template element named
                    // sPic, and a retweet's picture in rPic. The template names must match these
                    // strings.
                    if (tmp_status.HasPicUI == Visibility.Visible)
                    {
                        tmp_pic = ListBoxSet.FindElementImage(lbItem, typeof(Image), "sPic") as Image;
                    }
                    else
                    {
                        tmp_pic = ListBoxSet.FindElementImage(lbItem, typeof(Image), "rPic") as Image;
                    }
                    // When no matching Image is found, App.ImageCache keeps its previous value.
                    if (tmp_pic != null)
                    {

                        App.ImageCache = new ImageCache(tmp_pic.Source, tmp_status.id, 25);
                    }
                }
                // 导航
                App.ViewModel.StackRawStatus.Push(tmp_status);
                NavigationService.Navigate(new Uri("/Pages/StatusDetaiPage.xaml", UriKind.Relative));
                // 重置选择
                listbox.SelectedIndex = -1;
            }
        }
        /// <summary>
        /// 指定空间跳转到用户个人详细信息
        /// </summary>
        private void UserThumbnail_Click(object sender, RoutedEventArgs e)
        {
            // The tapped control's DataContext must implement IGetUser. The user is pushed only
            // when the stack is empty or its top has a different id. Tapping the same user twice
            // therefore leaves one entry, not two.
            IGetUser tmp_item = ((sender as Control).DataContext) as IGetUser;
            //加入直接进入详情页后直到返回去的时候会重叠的问题,之后再后退一次才会退出
            if (App.ViewModel.StackRawUser.Count == 0 || App.ViewModel.StackRawUser.Peek().id != tmp_item.GetUser().id)
            {
                App.ViewModel.StackRawUser.Push(tmp_item.GetUser());
            }
            NavigationService.Navigate(new Uri("/Pages/UserDetailsPage.xaml", UriKind.Relative));
        }
        /// <summary>
        /// The sender's first visual child must be an Image whose DataContext is the RawStatus.
        /// That image is cached under the status id before the browse page opens.
        /// </summary>
        private void ImageBrowse_Click(object sender, RoutedEventArgs e)
        {
            //加载图片
            DependencyObject sp = VisualTreeHelper.GetChild(sender as DependencyObject, 0);
            Image img = sp as Image;
            RawStatus tmp_rawSta = (img.DataContext) as RawStatus;

            App.ImageCache = new ImageCache(img.Source, tmp_rawSta.id, 25);
            string minPicAddress, midPicAddress, hrPicAddress;
            // The status's own three picture sizes are used when it has a picture. Otherwise the
            // retweeted status's pictures are used.
            if (tmp_rawSta.HasPicUI == Visibility.Visible)
            {
                minPicAddress = tmp_rawSta.thumbnail_pic;
                midPicAddress = tmp_rawSta.bmiddle_pic;
                hrPicAddress = tmp_rawSta.original_pic;
            }
            else
            {
                minPicAddress = tmp_rawSta.retweeted_status.thumbnail_pic;
                midPicAddress = tmp_rawSta.retweeted_status.bmiddle_pic;
                hrPicAddress = tmp_rawSta.retweeted_status.original_pic;
            }
            // The three addresses are concatenated into the query as they are. For addresses a, b
            // and c the URI becomes /Pages/ImageBrowsePage.xaml?Min=a&Mid=b&HR=c.
            string url = "/Pages/ImageBrowsePage.xaml?Min=" + minPicAddress + "&Mid=" + midPicAddress + "&HR=" + hrPicAddress;
            NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }
        private void UserDetails_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag picks the target page, and unknown tags are ignored. These are the
            // same destinations as the menu items, without feedback.
            string tag = ((sender as Button).Tag).ToString();
            switch (tag)
            {
                case "search":
                    NavigationService.Navigate(new Uri("/Pages/SearchPage.xaml?Mode=0", UriKind.Relative));
                    break;
                case "account":
                    NavigationService.Navigate(new Uri("/Pages/AccountManager.xaml", UriKind.Relative));
                    break;
                case "draft":
                    NavigationService.Navigate(new Uri("/Pages/DraftPage.xaml", UriKind.Relative));
                    break;
                case "setting":
                    NavigationService.Navigate(new Uri("/Pages/SettingPage.xaml", UriKind.Relative));
                    break;
                default:
                    break;
            }
        }
        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            // Each title is checked in its own if. The item's Text must equal one of the
            // LanguageResource titles used in the constructor. Feedback reuses the new-post page,
            // marked with the #feedback fragment.
            string title = (sender as ApplicationBarMenuItem).Text;
            if (title == LanguageResource.search_title)
            {
                NavigationService.Navigate(new Uri("/Pages/SearchPage.xaml?Mode=0", UriKind.Relative));
            }
            if (title == LanguageResource.account_title)
            {
                NavigationService.Navigate(new Uri("/Pages/AccountManager.xaml", UriKind.Relative));
            }
            if (title == LanguageResource.draft_title)
            {
                NavigationService.Navigate(new Uri("/Pages/DraftPage.xaml", UriKind.Relative));
            }
            if (title == LanguageResource.feedback_title)
            {
                NavigationService.Navigate(new Uri("/Pages/NewStatusPage.xaml#feedback", UriKind.Relative));
            }
            if (title == LanguageResource.setting_title)
            {
                NavigationService.Navigate(new Uri("/Pages/SettingPage.xaml", UriKind.Relative));
            }
        }
        /// <summary>
        /// 现在从sender中取得tag的string来判断是收藏，删除，转发，评论
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // This acts on TimeLineList.HoldAtItem, the item held when the context menu opened. If
            // that item is missing or is not a RawStatus, nothing happens.
            string tag = ((sender as MenuItem).Tag).ToString();
            if (TimeLineList.HoldAtItem != null)
            {
                RawStatus rStatus = TimeLineList.HoldAtItem as RawStatus;
                if (rStatus != null)
                {
                    switch (tag)
                    {
                        case "收藏":
                            //收藏或者取消收藏
                            App.ViewModel.ContextMenu(tag, rStatus);
                            break;
                        case "转发":
                            {
                                App.ViewModel.StackRawStatus.Push(rStatus);
                                PhoneApplicationService.Current.State["commentNrepost"] = App.ViewModel.CommentNRepostTran;
                                NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=status&todo=repost", UriKind.Relative));
                                break;
                            }
                        case "评论":
                            {
                                App.ViewModel.StackRawStatus.Push(rStatus);
                                PhoneApplicationService.Current.State["commentNrepost"] = App.ViewModel.CommentNRepostTran;
                                NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=status&todo=comment", UriKind.Relative));
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// 通过按钮按下过后的值判断跳转到那个页面：mystatus,myfollowers,myfriends
        /// </summary>
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag is read as a string and goes into the Index query unchanged. For
            // example, "friends" opens CurrentUser.xaml?Index=friends. Tags outside the four
            // cases, including null, fall through.
            string tag = (sender as Button).Tag as string;
            switch (tag)
            {
                case "friends":

                    NavigationService.Navigate(new Uri("/Pages/CurrentUser.xaml?Index=friends", UriKind.Relative));
                    break;
                case "followers":

                    NavigationService.Navigate(new Uri("/Pages/CurrentUser.xaml?Index=followers", UriKind.Relative));
                    break;
                case "favorite":

                    NavigationService.Navigate(new Uri("/Pages/CurrentUser.xaml?Index=favorite", UriKind.Relative));
                    break;
                case "status":

                    NavigationService.Navigate(new Uri("/Pages/CurrentUser.xaml?Index=status", UriKind.Relative));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 跳转到用户发来的acktest
        /// </summary>
        private void DirectList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listbox = sender as ListBox;
            if (listbox.SelectedIndex != -1)
            {
                // The selected item must implement IGetSimpleUser. The simple user reaches the
                // direct-message page through application state under "user", not through the URI.
                IGetSimpleUser tmp_simpUser = listbox.SelectedValue as IGetSimpleUser;
                PhoneApplicationService.Current.State["user"] = tmp_simpUser.GetSimpleUser();
                NavigationService.Navigate(new Uri("/Pages/DirectMessagePage.xaml", UriKind.Relative));
                //reset lbselected
                listbox.SelectedIndex = -1;
            }
        }


        /// <summary>
        /// 消息栏中跳转的时候会触发这个代码
        /// </summary>
        private void SetAppBarInMessage()
        {
            // Chooses one of two layouts from ShowDirctMSG, so callers must set the visibility
            // flags before calling this.
            ApplicationBar.IsVisible = true;
            if (App.ViewModel.ShowDirctMSG == Visibility.Collapsed)
            {
                //重置AppBar.
                if (ApplicationBar.Buttons.Count == 1)
                {
                    // A one-button bar is taken to be the refresh-only layout already, so nothing
                    // is rebuilt.
                    return;
                }
                ApplicationBar.Buttons.Clear();
                ApplicationBarIconButton refresh = new ApplicationBarIconButton();
                refresh.Text = LanguageResource.refresh_title;
                refresh.IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_refresh.png", UriKind.Relative);
                refresh.Click += new EventHandler(ReFreshStatus_Click);
                ApplicationBar.Buttons.Add(refresh);

                ApplicationBar.IsVisible = true;
                ApplicationBar.IsMenuEnabled = false;
                ApplicationBar.Mode = ApplicationBarMode.Minimized;
            }
            else
            {
                // The direct-message layout is always cleared and rebuilt. It has two buttons, new
                // message (reusing the new-post icon) and refresh, and uses Default mode with the
                // menu disabled. Its count of two is what Pivot_SelectionChanged checks with "< 3"
                // and "> 1".
                ApplicationBar.Buttons.Clear();
                ApplicationBarIconButton newdm = new ApplicationBarIconButton();
                newdm.Text = LanguageResource.newdm_title;
                newdm.IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_newweibo.png", UriKind.Relative);
                newdm.Click += new EventHandler(DirectUserList);
                ApplicationBar.Buttons.Add(newdm);
                ApplicationBarIconButton refresh = new ApplicationBarIconButton();
                refresh.Text = LanguageResource.refresh_title;
                refresh.IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\home_button_refresh.png", UriKind.Relative);
                refresh.Click += new EventHandler(ReFreshStatus_Click);
                ApplicationBar.Buttons.Add(refresh);

                ApplicationBar.Mode = ApplicationBarMode.Default;
                ApplicationBar.IsMenuEnabled = false;
            }
        }
        private void CurrentUserDetails_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/ShowCurrentUserDetailsPage.xaml", UriKind.Relative));
        }
        #endregion
        #region 发消息相关
        /// <summary>
        /// 从@我的列表跳转到newDM的列表
        /// </summary>
        private void DirectUserList(object sender, EventArgs e)
        {
            // Mode=1 here and Mode=0 from the search menu item are the only difference between the
            // two ways into the search page.
            NavigationService.Navigate(new Uri("/Pages/SearchPage.xaml?Mode=1", UriKind.Relative));
        }
        #endregion




        #region 微博相关AppBar
        /// <summary>
        /// 铅笔点击跳转新建微博
        /// </summary>
        private void NewStatus_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/NewStatusPage.xaml", UriKind.Relative));

        }
        /// <summary>
        /// 照相机按钮点击跳转到拍照发微博
        /// </summary>
        private void TakePicStatus_Click(object sender, EventArgs e)
        {
            // The state=DirectTakePic query value is how the new-post page is told to start from
            // the camera.
            NavigationService.Navigate(new Uri("/Pages/NewStatusPage.xaml?state=DirectTakePic", UriKind.Relative));
        }
        private void ReFreshStatus_Click(object sender, EventArgs e)
        {
            // Refresh works on whichever pivot item is selected. The timeline reloads and scrolls
            // to its first status. The message item refreshes its visible sub-list with true as
            // the second argument. The profile item requests getMyInfo.
            switch (_pivot.SelectedIndex)
            {
                case 0:
                    
                    App.ViewModel.RefreshTimeLine(true);
                    if (TimeLineList.Items.Count > 0)
                        TimeLineList.ScrollIntoView(App.ViewModel.FriendsTimeline.Statuses[0]);
                    break;
                case 1:
                    //根据不同的tag区分mention,comment,direct
                    if (MentionList.Visibility == Visibility.Visible)
                    {
                        App.ViewModel.InvokeMessageUnitAPI("mention", true);
             
                    }
                    if (CommentList.Visibility == Visibility.Visible)
                    {
                        App.ViewModel.InvokeMessageUnitAPI("comment", true);
            
                    }
                    if (DirectList.Visibility == Visibility.Visible)
                    {
                        App.ViewModel.InvokeMessageUnitAPI("direct", true);
                       
                    }
                    break;
                case 2:
                    App.ViewModel.InvokeAPI("getMyInfo");
                    break;
                case 3:
                    break;
                default:
                    break;
            }
            if (_pivot.SelectedIndex == 0)
            {
                App.ViewModel.RefreshTimeLine(true);
                if (TimeLineList.Items.Count > 0)
                    TimeLineList.ScrollIntoView(App.ViewModel.FriendsTimeline.Statuses[0]);
            }
        }
        /// <summary>
        /// 用于群组的话，直接采用AppBar中的group——pop上去
        /// </summary>
        private void Group_Click(object sender, EventArgs e)
        {
            // Both storyboards are stopped first so that only one runs at a time. IsHitTestVisible
            // records whether the popup is open. The group list is fetched again each time the
            // popup opens.
            GroupPopupAnimation_Up.Stop();
            GroupPopupAnimation_Down.Stop();
            if (TimeLineList.IsHitTestVisible)
            {
                App.ViewModel.GetGroupList();
                GroupPopupAnimation_Up.Begin();
                TimeLineList.IsHitTestVisible = false;
            }
            else
            {
                GroupPopupAnimation_Down.Begin();
                TimeLineList.IsHitTestVisible = true;
            }
        }
        #endregion
        /// <summary>
        /// 提供回调
        /// </summary>
        /// <param name="content"></param>
        public void ShowMessage(string content)
        {
            // The text is assigned before isShowed is set, so the banner already holds the new
            // content when it is flagged as shown.
            timelineMSG.MessageContent = content;
            timelineMSG.isShowed = true;
        }
        private void GroupPopup_Click(object sender, RoutedEventArgs e)
        {
            // The button's Name, not its Tag, selects the feature. The five names are passed to
            // ChangeTimeline_Feature unchanged, so renaming those buttons in XAML stops them from
            // matching.
            string tag = (sender as Button).Name;
            switch (tag)
            {
                case "All_Timeline":
                case "Write_Timeline":
                case "Pic_Timeline":
                case "Music_Timeline":
                case "Video_Timeline":
                    App.ViewModel.ChangeTimeline_Feature(tag);
                    //List收缩到最上
                    GroupPopupAnimation_Up.Stop();
                    GroupPopupAnimation_Down.Stop();
                    TimeLineList.IsHitTestVisible = true;
                    GroupPopupAnimation_Down.Begin();
                    break;
                default:
                    break;
            }
        }
        private void Group_SelectionChanged(object sender, EventArgs e)
        {
            GroupPopupAnimation_Up.Stop();
            GroupPopupAnimation_Down.Stop();
            //获取组中数据并指定
            Button btn = sender as Button;
            // The tapped button's DataContext must be a GroupItem. An item with an empty id loads
            // nothing, but the popup still closes.
            GroupItem item = (btn.DataContext) as GroupItem;
            if (item.id != String.Empty)
            {
                // The check is made on id, but idstr and the group name are what get passed to the
                // view model.
                App.ViewModel.GetGroupStatus(item.idstr, item.name);
            }
            TimeLineList.IsHitTestVisible = true;
            GroupPopupAnimation_Down.Begin();
        }
        /// <summary>
        /// 暂时不用从消息提示中跳转到到app.Viewmodel.NotifyCount.Tag中的消息列表
        /// 直接加载可见的tag，在从别的页面返回的时候才需要再请求
        /// </summary>
        private void UnreadNotify_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            string tag = (btn.Tag).ToString();
            // The badge button hides itself on every tap, whatever its tag.
            btn.Visibility = Visibility.Collapsed;
            if (tag == "messageUnread")
            {
                // This switches to the message pivot item. Then the first sub-tab with a positive
                // count is opened, checked in the order mentions, comments, direct. The counts
                // must be numeric strings for int.Parse. With mention "0", cmt "3" and dm "1",
                // comments open.
                _pivot.SelectedIndex = 1;
                if (int.Parse(App.ViewModel.NotifyCount.mention_status)>0)
                {
                    // The sub-tab handlers receive null as their event argument, which they never
                    // read.
                    AtMe_Click(this, null);
                }
                else if (int.Parse(App.ViewModel.NotifyCount.cmt)>0)
                {
                    CommentsMe_Click(this, null);
                }
                else if (int.Parse(App.ViewModel.NotifyCount.dm) > 0)
                {
                    DirectMe_Click(this, null);
                }

            }
            if (tag == "followerUnread")
            {
                NavigationService.Navigate(new Uri("/Pages/CurrentUser.xaml?Index=followers", UriKind.Relative));
            }
        }
        private void Channel_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/ChannelPage.xaml", UriKind.Relative));
        }
        private void Theme_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/ThemeManagePage.xaml", UriKind.Relative));
        }

        private void _pivot_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A tap anywhere on the pivot while the popup is open closes it.
            if (!TimeLineList.IsHitTestVisible)
            {
                GroupPopupAnimation_Up.Stop();
                GroupPopupAnimation_Down.Stop();
                GroupPopupAnimation_Down.Begin();
                TimeLineList.IsHitTestVisible = true;
            }
        }
        private void TextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (TimeLineList.Items != null && TimeLineList.Items.Count > 0)
            {
                // Scrolls the timeline back to its first item when it has any.
                TimeLineList.ScrollIntoView(TimeLineList.Items[0]);
            }
            // Marking the tap handled keeps this routed event from reaching Tap handlers further
            // up the tree.
            e.Handled = true;
        }
        private void TextBlock_Tap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Only the visible message sub-list scrolls to its first item. Empty lists are left
            // alone.
            if (MentionList.Visibility == Visibility.Visible)
            {
                if (MentionList.Items != null && MentionList.Items.Count > 0)
                {
                    MentionList.ScrollIntoView(MentionList.Items[0]);
                }
            }
            if (CommentList.Visibility == Visibility.Visible)
            {
                if (CommentList.Items != null && CommentList.Items.Count > 0)
                {
                    CommentList.ScrollIntoView(CommentList.Items[0]);
                }
            }
            if (DirectList.Visibility == Visibility.Visible)
            {
                if (DirectList.Items != null && DirectList.Items.Count > 0)
                {
                    DirectList.ScrollIntoView(DirectList.Items[0]);
                }
            }
            e.Handled = true;
        }
        #region Help
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            //转发跳转之前将commentob设置为status
            //如果来自mentioncmt,则设置为别人的评论
            var t_obj = ((sender as Control).DataContext);
            // Only an object whose exact runtime type is Comment acts, so other DataContexts do
            // nothing.
            if (t_obj.GetType() == typeof(Comment))
            {
                App.ViewModel.StackRawStatus.Push((t_obj as Comment).Status);
                // The comment's parent status goes on the shared stack, and the comment itself
                // becomes CommentOB on the transfer object. That object is stored in application
                // state under "commentNrepost" before the reply page opens.
                App.ViewModel.CommentNRepostTran.CommentOB = t_obj as Comment;
                PhoneApplicationService.Current.State["commentNrepost"] = App.ViewModel.CommentNRepostTran;
                NavigationService.Navigate(new Uri("/Pages/CommentNRepost.xaml?original=comment&todo=reply", UriKind.Relative));
            }
        }
        #endregion
    }
}
