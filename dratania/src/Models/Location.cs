/*
 * Builds a location from a JSON token that has a "type" field and a "coordinates" array of at
 * least two entries, keeping every value as a string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Newtonsoft.Json.Linq;

namespace dratania.Models
{
    public class Location
    {
        public Location()
        {
        }
        public Location(JToken data)
        {
            // A null token leaves all three properties null, just as the parameterless constructor
            // does.
            if (data != null)
            {
                this.type = data["type"].ToString();
                this.longitude = (data["coordinates"] as JArray)[1].ToString();
                this.latitude = (data["coordinates"] as JArray)[0].ToString();
            }
        }

        public string type { get; set; }
        public string longitude { get; set; }
        public string latitude { get; set; }
    }
}
