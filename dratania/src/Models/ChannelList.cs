/*
 * Holds channels for binding: Add wraps each element of a JSON array in a ChannelItem and appends
 * it on the calling thread, keeping array order; the collection is never replaced.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;

namespace dratania.Models
{
    public class ChannelList
    {       
        public  ObservableCollection<ChannelItem> Channels { get; private set; }
        public ChannelList() {
            Channels = new ObservableCollection<ChannelItem>();
        }
        public void Add(JArray array) {
            foreach (JToken item in array) {
                Channels.Add(new ChannelItem(item));
            }
        }
    }
}
