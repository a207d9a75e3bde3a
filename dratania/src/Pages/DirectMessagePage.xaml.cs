/*
 * Runs a direct-message conversation screen. The constructor sets a DirectMessageViewModel as the
 * DataContext and applies the theme to the send button. On arrival the page reads the conversation
 * partner from PhoneApplicationService state. It passes that partner, with the message list, input
 * box, prompt and progress bar, to the view model, which does the loading, sending and deleting.
 * The send button and the list's context menu only forward text, ids and action names to that view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using dratania.ViewModels;
using dratania.Models;
using Microsoft.Phone.Shell;

namespace dratania.Pages
{
    public partial class DirectMessagePage : PhoneApplicationPage
    {
        DirectMessageViewModel _vm;
        public DirectMessagePage()
        {
            InitializeComponent();
            if (_vm == null)
            {
                _vm = new DirectMessageViewModel();
            }
            this.DataContext = _vm;
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri("\\Theme\\" + App.MyTheme.Name + "\\button_send.png", UriKind.Relative);
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = LanguageResource.send_title;
            this.ApplicationBar.BackgroundColor = App.MyTheme.AppBarBrush;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // First() is the most recent back entry. When that entry is the search page in Mode=1
            // it is removed, so Back from here skips it. First() needs a non-empty back stack.
            if (this.NavigationService.BackStack.First().Source.ToString() == "/Pages/SearchPage.xaml?Mode=1")
            {
                this.NavigationService.RemoveBackEntry();
            }
            // The caller passes the conversation partner through the "user" state entry, and it is
            // removed after use so a stale user is not picked up later; coming back, the
            // conversation already shown stays.
            if (PhoneApplicationService.Current.State.ContainsKey("user"))
            {
                SimpleUser user = PhoneApplicationService.Current.State["user"] as SimpleUser;
                _vm.InitUserInfo(user, this._directList, this._tb, this._msePrompt, this.progressBar);
                PhoneApplicationService.Current.State.Remove("user");
            }
        }

        private void _tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            _vm.SetMargin(this._tb.ActualHeight);
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            this._directList.Focus();
            if (this._tb.Text.Length > 0)
            {
                _vm.SendDM(this._tb.Text);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            string actionName = (sender as FrameworkElement).Tag.ToString();
            // The menu item's DataContext is the message it was opened on, and its ListBoxItem
            // container gives the same message through Content.
            ListBoxItem item = this._directList.ItemContainerGenerator.ContainerFromItem((sender as Microsoft.Phone.Controls.MenuItem).DataContext) as ListBoxItem;
            DirectMessage message = item.Content as DirectMessage;
            switch (actionName)
            {
                case "del":
                    _vm.DelDM(actionName, message.id);
                    break;
                // For delAll the other party's id is sent. A message from someone else (for
                // example sender 200 while the current user is 100) gives its sender. A message
                // the current user sent gives its recipient.
                case "delAll":
                    if (message.sender_id != Account.Decode(App.Accounts.CurrentUser.Uid))
                    {
                        _vm.DelDM(actionName, message.sender_id);
                    }
                    else
                    {
                        _vm.DelDM(actionName, message.recipient_id);
                    }
                    break;

                case "copy":
                    System.Windows.Clipboard.SetText(message.text);
                    break;
            }
        }
    }
}
