/*
 * Shows the saved drafts through a DraftViewModel. Tapping a draft hands a new Draft built from it
 * to NewStatusPage through application state under "draft". A context menu item deletes a draft.
 * As an IGlobalMessage target, ShowMessage shows a banner, and after a successful send it deletes
 * the draft that was stored under "senddraft".
 */
using System;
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
    public partial class DraftPage : PhoneApplicationPage, IGlobalMessage
    {
        DraftViewModel _vm;
        public DraftPage()
        {
            InitializeComponent();
            if (_vm == null)
            {
                _vm = new DraftViewModel();
            }
            this.DataContext = _vm;
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        private void DraftList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DraftList.SelectedIndex != -1)
            {
                // PhoneApplicationService state carries the object across the navigation, because
                // the target page is opened only by URI.
                Draft draft = new Draft(DraftList.SelectedValue as Draft);
                PhoneApplicationService.Current.State["draft"] = draft;
                this.NavigationService.Navigate(new Uri("/Pages/NewStatusPage.xaml", UriKind.Relative));

                // Resetting the selection lets the same draft be tapped again later; the
                // SelectionChanged call this triggers is ignored by the -1 check above.
                DraftList.SelectedIndex = -1;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is the bound list item, so its generated ListBoxItem is
            // looked up and that container's Content is what gets deleted.
            var container = (DraftList.ItemContainerGenerator.ContainerFromItem((sender as MenuItem).DataContext)) as ListBoxItem;
            DraftItem draftItem = container.Content as DraftItem;
            _vm.Delete(draftItem);
        }



        public void ShowMessage(string content)
        {
            SendMSG.MessageContent = content;
            SendMSG.isShowed = true;
            // Success is recognised only by comparing the text with the localized success title;
            // any other message, including a failure, just reloads the list.
            if (content == LanguageResource.send_success_title)
            {
                // The sending code must have put the draft under "senddraft" before this message
                // arrives; the key is cleared afterwards so a stale draft is not deleted twice.
                Draft d = PhoneApplicationService.Current.State["senddraft"] as Draft;
                
                _vm.Delete(d);
                PhoneApplicationService.Current.State.Remove("senddraft");
            }
            else
            {
                _vm.Refresh();
            }
        }

    }
}
