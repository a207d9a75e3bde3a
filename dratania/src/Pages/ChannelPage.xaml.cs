/*
 * Shows channels in a data-bound list and routes a tapped channel by its type. On construction the
 * list is filled from the saved "Channel" setting, or from the bundled channel.txt, parsed as a
 * JSON array. Topic channels open the search page, web channels open the browser at the item's
 * description, and weibo, repost and comment channels are handed through application state to the
 * detail page.
 */
namespace dratania.Pages
{
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Microsoft.Phone.Tasks;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using dratania.APIs;
    using dratania.Models;

    public partial class ChannelPage : PhoneApplicationPage
    {
        // Properties
        public ChannelList Channelslist { get; private set; }

        public ChannelPage()
        {
            this.InitializeComponent();
            this.Channelslist = new ChannelList();
            this.Channels.DataContext = this.Channelslist;
            if (Channelslist.Channels.Count == 0)
            {
                string local = FileHelper.LoadSetting("Channel") as string;
                if (local == null)
                {
                    // This is the fallback when no channel list has been saved as a setting.
                    local = FileHelper.ReadAllString("/dratania;component/channel.txt");
                }
                OnGetChannelCompleted(local);
            }
        }

        private void Channel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Channels.SelectedIndex != -1)
            {
                ChannelItem currentItem = this.Channels.SelectedValue as ChannelItem;
                string type = currentItem.type;
                if (type != null)
                {
                    // A type outside the handled ones, or a null type, does nothing except clear
                    // the selection.
                    if (!(type == "weibo" || type == "repost" || type == "comment"))
                    {
                        if (type == "topic")
                        {
                            // The channel name is URL-encoded so it survives as the Qkey query
                            // value.
                            base.NavigationService.Navigate(new Uri("/Pages/SearchPage.xaml?Mode=2&Qkey=" + currentItem.name.UrlEncode(), UriKind.Relative));
                        }
                        else if (type == "web")
                        {
                            // The description must hold an absolute URI, or the Uri constructor
                            // throws.
                            new WebBrowserTask { Uri = new Uri(currentItem.description, UriKind.Absolute) }.Show();
                        }
                    }
                    else
                    {
                        // The item is passed through the "channel" state key, not the query
                        // string.
                        PhoneApplicationService.Current.State["channel"] = currentItem;
                        base.NavigationService.Navigate(new Uri("/Pages/ChannelDetailPage.xaml", UriKind.Relative));
                    }
                }
                // Clearing the selection lets the same channel be tapped again; the
                // SelectionChanged this raises is ignored by the -1 check.
                this.Channels.SelectedIndex = -1;
            }
        }

        private void OnGetChannelCompleted(string data)
        {
            JArray RawAsJarray = JArray.Parse(data);
            // JArray.Parse throws if the text is not a JSON array, which fails the constructor.
            // The Add is posted to the UI dispatcher because Channelslist is bound to the list
            // control.
            Deployment.Current.Dispatcher.BeginInvoke(() => this.Channelslist.Add(RawAsJarray));
        }
    }

    
}
