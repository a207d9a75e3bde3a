/*
 * Collects banner ads for binding: Add wraps each element of a JSON array in a BannerAD and
 * appends it on the calling thread, keeping array order.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
namespace dratania.Models
{
    public class AdlList
    {
        public ObservableCollection<BannerAD> Ads { get; private set; }
        public AdlList() {
            Ads = new ObservableCollection<BannerAD>();
        }
        public void Add(JArray array) {
            foreach (JToken item in array) {
                Ads.Add(new BannerAD(item));
            }
        }
    }
}
