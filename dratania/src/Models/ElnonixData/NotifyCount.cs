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

        /// <summary>
        /// @我、评论和私信的未读数之和，首页的新消息提示用
        /// </summary>
        public string message
        {
            get { return (mention_status.ToInt32() + cmt.ToInt32() + dm.ToInt32()).ToString(); }
        }
    }
}
