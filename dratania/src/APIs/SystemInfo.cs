namespace dratania.APIs
{
    /// <summary>
    /// The roots of the app's own (Elnonix) service calls; each points at the endpoint APIURL
    /// names for it.
    /// </summary>
    public static class SystemInfo
    {
        public const string ElnonixApiRoot_UserTimeline_Batch = APIURL.ROOTURL_USER_BATCH_STATUS;
        public const string ElnonixApiRoot_StatuesHot_Repost = APIURL.ROOTURL_DAILY_REPOST;
        public const string ElnonixApiRoot_StatuesHot_Comment = APIURL.ROOTURL_WEEKLY_COMMENTS;
        public const string ElnonixApiRoot_Topic = APIURL.ROOTURL_TOPIC_CHANNEL;
        public const string ElnonixApiRoot_ShortLinkInfo = "http://appserver.example/v1/shortlinkinfo";
    }
}
