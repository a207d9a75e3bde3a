/*
 * Turns a place record from a JSON token into string properties. The constructor copies thirteen
 * keyed values by calling ToString on each, so coordinates, distance and flags such as has_event
 * stay in text form. AccountManager's two methods have empty bodies.
 */
namespace dratania.Models
{
    public class LocationByJiePang
    {
        #region Properties
        public string mayor_description { get; set; }
        public string tel { get; set; }
        public string name { get; set; }
        public string lon { get; set; }
        public string has_event { get; set; }
        public string has_surprise { get; set; }
        public string has_mayor_coupon { get; set; }
        public string link { get; set; }
        public string lat { get; set; }
        public string dist { get; set; }
        public string guid { get; set; }
        public string categories { get; set; }
        public string addr { get; set; }
        #endregion
        /// <summary>
        /// Every key must be present: a missing key makes the indexer return null and the ToString
        /// call then throws. Nested values such as categories come out as their JSON text.
        /// </summary>
        public LocationByJiePang(Newtonsoft.Json.Linq.JToken data)
        {
            mayor_description = data["mayor_description"].ToString();
            tel = data["tel"].ToString();
            name = data["name"].ToString();
            lon = data["lon"].ToString();
            has_event = data["has_event"].ToString();
            has_surprise = data["has_surprise"].ToString();
            has_mayor_coupon = data["has_mayor_coupon"].ToString();
            link = data["link"].ToString();
            lat = data["lat"].ToString();
            dist = data["dist"].ToString();
            guid = data["guid"].ToString();
            categories = data["categories"].ToString();
            addr = data["addr"].ToString();
        }

    }

    public class AccountManager
    {
        public void GetUserAccount()
        {
        }

        public void SaveUserInfo()
        {
        }
    }
}
