/*
 * Holds one status group, built either from a JSON token, where every field is read as a string
 * and a missing key throws, or from explicit strings. CreateEmptyGroup gives a group whose id and
 * idstr are the same value and whose mode and visible are empty.
 */
using System.ComponentModel;

using Newtonsoft.Json.Linq;

namespace dratania.Models
{
    public class GroupItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed ids for groups that come from no data; CreateEmptyGroup can take them.
        /// </summary>
        public const string All_STATUS_GROUP_ID = "-0001";

        public const string BILATERAL_STATUS_GROUP_ID = "-0002";

        /// <summary>
        /// Example: CreateEmptyGroup("-0001", name) yields id and idstr both "-0001".
        /// </summary>
        public static GroupItem CreateEmptyGroup(string id,string groupName)
        {
            return new GroupItem(id, id, groupName, string.Empty, string.Empty);
        }

        public GroupItem(string id, string idstr, string name, string mode, string visible)
        {
            this.id = id;
            this.idstr = idstr;
            this.name = name;
            this.mode = mode;
            this.visible = visible;
        }

        public GroupItem(JToken data)
        {
            this.id = data["id"].ToString();
            this.idstr = data["idstr"].ToString();
            this.name = data["name"].ToString();
            this.mode = data["mode"].ToString();
            this.visible = data["visible"].ToString();
        }

        public string id { get; set; }
        public string idstr { get; set; }
        public string name { get; set; }
        public string mode { get; set; }
        public string visible { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        } 
    }
}
