/*
 * Holds one banner entry from a JSON token; each of its four fields is copied as a string, and a
 * missing key throws.
 */
using Newtonsoft.Json.Linq;

namespace dratania.Models
{
    public class BannerAD
    {

        public BannerAD(JToken data)
        {
            this.image_large = data["image_large"].ToString();
            this.url = data["url"].ToString();
            this.image_small = data["image_small"].ToString();
            this.name = data["name"].ToString();
        }

        public string image_large { get; set; }

        public string url { get; set; }

        public string image_small { get; set; }

        public string name { get; set; }
    }
}
