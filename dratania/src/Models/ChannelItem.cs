/*
 * Builds a channel entry from a JSON token, copying each field as a string, so a missing key
 * throws. When the token's avatar is empty, a bundled image path is used instead.
 */
using Newtonsoft.Json.Linq;

namespace dratania.Models
{
    public class ChannelItem
    {
        public enum ChannelType {topic,repost,comment,weibo,web}
        public ChannelItem(JToken data)
        {
            this.ad = data["ad"].ToString();
            this.name = data["name"].ToString();
            var ava = data["avatar"].ToString();
            // The four listed names share one image; any other name gives a path built from the
            // name, so name X gives /Images/Channel/X.jpg, without checking that the file exists.
            if (ava == "")
            {
                switch (this.name)
                {
                    case "自拍派对":
                    case "美食派对":
                    case "互粉派对":
                    case "晒包派对":
                        avatar = "/Images/Channel/热门话题.jpg";
                        break;
                    default:
                        avatar = "/Images/Channel/" + this.name + ".jpg";
                        break;
                }
            }
            else
                avatar = ava;
            this.filter = data["filter"].ToString();
            this.description = data["description"].ToString();
            this.type = data["type"].ToString();
            this.channel_id = data["channel_id"].ToString();
            this.uids = data["uids"].ToString();
        }


        public string ad { get; set; }
        public string avatar { get; set; }
        public string filter { get; set; }

        public string description { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string channel_id { get; set; }
        public string uids { get; set; }
    }
}
