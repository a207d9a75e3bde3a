namespace dratania.Models.ElnonixData
{
    /// <summary>
    /// The unread counts of remind/unread_count.json, each kept as the service's number text.
    /// </summary>
    public class NotifyCount
    {
        public string follower { get; set; }
        public string mention_status { get; set; }
        public string cmt { get; set; }
        public string dm { get; set; }
    }
}
