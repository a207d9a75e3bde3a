/*
 * Compile-time string and integer constants from which request addresses are assembled by
 * concatenation. They cover root endpoint URLs, query fragments that either end at '=' for a
 * caller value or already carry one, multipart field names for uploads, and bare names under the
 * KEY region. All members are const, so their values are copied into calling code when it is
 * compiled, and a change here takes effect only after those callers are rebuilt. Fragments differ
 * in whether they begin with '&', which decides where in a query each may be placed.
 */
namespace dratania.APIs
{
    public class APIURL
    {
        /// <summary>
        /// An integer 20, separate from the string page size in COUNT_ONEPAGE_URLPART; changing
        /// either one leaves the other as it is.
        /// </summary>
        public const int CACHE_DATA_MAXNUM = 20;

        /// <summary>
        /// Multipart field names for uploaded bytes: "pic" sits beside status-with-image posting
        /// and "image" beside avatar editing, and HttpWorkerRequest.CreatePostImageRequest takes
        /// such a name as its imageParameterName.
        /// </summary>
        public const string STATUS_WITH_IMAGE_PARAMETER_NAME = "pic";
        public const string AVATAR_IMAGE_PARAMETER_NAME = "image";

        #region URLPART
        /// <summary>
        /// This and SUB_VERSION_ELNONIX are complete name=value pairs without a leading '&amp;', so
        /// joining them needs AND_URLPART between: VERSION_ELNONIX + AND_URLPART +
        /// SUB_VERSION_ELNONIX gives "weicoversion=9&amp;subversion=100".
        /// </summary>
        public const string VERSION_ELNONIX = "weicoversion=9";
        public const string SUB_VERSION_ELNONIX = "subversion=100";
        public const string DESCRIPTION_WEICOSERVICE = "desc=";
        public const string USER_ID_WEICOSERVICE = "client_user_id=";
        /// <summary>
        /// The separator prefixed at compile time onto COUNTPARAM_URLPART and the FEATURE, TREND
        /// and TYPE fragments below, so those already start with '&amp;'.
        /// </summary>
        public const string AND_URLPART = "&";
        /// <summary>
        /// Fragments ending at '=' take the caller's value directly after them, e.g. UID_URLPART +
        /// "123" gives "uid=123"; bare ones like this need AND_URLPART in front unless they open
        /// the query.
        /// </summary>
        public const string ID_URLPART = "id=";
        /// <summary>
        /// Already begins with '&amp;', unlike ID_URLPART, so it can only follow another parameter
        /// and must not get a second AND_URLPART.
        /// </summary>
        public const string IDS_URLPART = "&ids=";
        public const string UID_URLPART = "uid=";
        public const string UIDS_URLPART = "uids=";
        public const string CID_URLPART = "cid=";
        public const string COUNT_URLPART = "count=";
        /// <summary>
        /// Holds the same text as CURSOR_URLPART, so either one produces "cursor=" in a URL.
        /// </summary>
        public const string MOREID_URLPART = "cursor=";
        /// <summary>
        /// The page size is kept as text so it can be joined into COUNTPARAM_URLPART at compile
        /// time; editing it changes that constant as well.
        /// </summary>
        public const string COUNT_ONEPAGE_URLPART = "20";
        public const string LASTID_URLPART = "since_id=";
        public const string EARLIERID_URLPART = "max_id=";
        public const string TOKEN_URLPART = "access_token=";
        /// <summary>
        /// Free text placed after STATUS_URLPART, COMMENT_URLPART or TEXT_URLPART must be
        /// percent-encoded, since a raw '&amp;' or '=' in it would start a new parameter.
        /// </summary>
        public const string STATUS_URLPART = "status=";  //原创Status文本内容
        public const string COMMENT_URLPART = "comment=";//评论微博评论文本内容
        public const string SEARCH_KEY_URLPART = "q=";
        public const string CURSOR_URLPART = "cursor=";
        public const string PAGE_URLPART = "page=";
        public const string TEXT_URLPART = "text=";
        public const string SCREEN_NAME_URLPART = "screen_name=";
        public const string DESCRIPTION_URLPART = "description=";//edit user profile
        public const string COMMENT_STATUS_URLPART = "comment_ori=";
        /// <summary>
        /// Evaluates to "&amp;count=20": separator, name and page size in one, so callers append it
        /// whole and add no value after it.
        /// </summary>
        public const string COUNTPARAM_URLPART = AND_URLPART + "count=" + COUNT_ONEPAGE_URLPART;
        /// <summary>
        /// Complete fragments "&amp;feature=1" and "&amp;feature=2"; FEATURE_URLPART below is the
        /// open form, e.g. FEATURE_URLPART + "0" gives "&amp;feature=0".
        /// </summary>
        public const string FEATURE_ORIGINAL_URLPART = AND_URLPART + "feature=1";
        public const string FEATURE_IMAGE_URLPART = AND_URLPART + "feature=2";
        public const string TREND_URLPART = AND_URLPART + "trend=";
        public const string FEATURE_URLPART = AND_URLPART + "feature=";
        public const string LIST_ID_URLPART = "&list_id=";
        public const string TYPE_URLPART = AND_URLPART + "type=";
        /// <summary>
        /// FORMAT, SIZE and ZOOM carry fixed values (jpg, 450x240, 13), while COORDINATES, CENTER
        /// and NAMES end at '=' for caller-supplied values; every one begins with '&amp;', so none
        /// may open a query.
        /// </summary>
        public const string FORMAT_URLPART = "&format=jpg";
        public const string COORDINATES_URLPART = "&markers=";
        public const string CENTER_COORDINATES_URLPART = "&center=";
        public const string NAMES_URLPART = "&names=";
        public const string SIZE_URLPART = "&size=450x240";
        public const string ZOOM_URLPART = "&zoom=13";
        #endregion
        #region KEY
        /// <summary>
        /// Bare names with no '=' or '&amp;', unlike the URLPART fragments, so they are not meant
        /// to be joined into query strings.
        /// </summary>
        public const string USER_ARRAY_NAME = "users";
        public const string STATUS_ARRAY_NAME = "statuses";
        public const string COMMENT_ARRAY_NAME = "comments";
        public const string REPOST_ARRAY_NAME = "reposts";
        public const string FAVORITES_ARRAY_NAME = "favorites";
        public const string GROUP_ARRAY_NAME = "lists";
        public const string DIRECTMESSAGE_USERLIST_ARRAY_NAME = "user_list";
        public const string DIRECTMESSAGE_ARRAY_NAME = "direct_messages";
        public const string RESPONSE_ELNONIX_SERVICE_ARRAY_NAME = "response";
        public const string AD_ELNONIX_SERVICE_ARRAY_NAME = "bannerAD";
        #endregion
        #region URL
        /// <summary>
        /// Root URLs end at the path and carry no '?', which the caller adds before the first
        /// parameter; ROOTURL_USERINFO and ROOTURL_ONE_USER_INFO below hold the identical address,
        /// so editing one does not change the other.
        /// </summary>
        public const string ROOTURL_GET_TOKEN = "https://api.weibo.com/oauth2/access_token";

        //my timeline,1fid
        public const string ROOTURL_FRIENDS_TIMELINE = "https://api.weibo.com/2/statuses/friends_timeline.json";

        //互相关注的时间线
        public const string ROOTURL_BILATERAL_TIMELINE = "https://api.weibo.com/2/statuses/bilateral_timeline.json";

        //user_timeline
        public const string ROOTURL_USERINFO = "https://api.weibo.com/2/users/show.json";

        //2me,20
        public const string ROOTURL_COMMENT_2_ME = "https://api.weibo.com/2/comments/to_me.json";

        //mentions ME,20
        public const string ROOTURL_MENTION_ME = "https://api.weibo.com/2/statuses/mentions.json";

        //20
        public const string ROOTURL_GET_COMMENT_OF_STATUS = "https://api.weibo.com/2/comments/show.json";

        //send_repost_one_status
        public const string ROOTURL_REPOST_ONE_STATUS = "https://api.weibo.com/2/statuses/repost.json";

        //all original of someone
        public const string ROOTURL_ALL_STATUSES_USER = "https://api.weibo.com/2/statuses/user_timeline.json";

        //friends
        public const string ROOTURL_FRIENDS = "https://api.weibo.com/2/friendships/friends.json";

        //followers,最多返回不能超过200条记录.
        public const string ROOTURL_FOLLOWERS = "https://api.weibo.com/2/friendships/followers.json";

        //Favorite_one_status
        public const string ROOTURL_FAVORITE_ONESTATUS = "https://api.weibo.com/2/favorites/create.json";

        //仅为自己收藏
        public const string ROOTURL_DELETE_FAVORITE_ONESTATUS = "https://api.weibo.com/2/favorites/destroy.json";

        //发布一条微博
        public const string ROOTURL_NEW_STATUS = "https://api.weibo.com/2/statuses/update.json";

        //发图片微博
        public const string ROOTURL_NEW_STATUS_WITH_PIC = "https://api.weibo.com/2/statuses/upload.json";

        //get_reposts_of_one_status
        public const string ROOTURL_GET_REPOST_OF_STATUS = "https://api.weibo.com/2/statuses/repost_timeline.json";
        /// <summary>
        /// The three search endpoints differ only in their last path segment.
        /// </summary>
        public const string ROOTURL_SEARCH_STATUS = "https://api.weibo.com/2/search/statuses.json";
        public const string ROOTURL_SEARCH_USER = "https://api.weibo.com/2/search/users.json";
        public const string ROOTURL_SEARCH_TOPIC = "https://api.weibo.com/2/search/topics.json";

        //显示多个ID用户.
        public const string ROOTURL_USERS_INFO = "https://api.weibo.com/2/users/show_batch.json";

        //user info
        public const string ROOTURL_ONE_USER_INFO = "https://api.weibo.com/2/users/show.json";

        //加关注
        public const string ROOTURL_ADD_FRIEND = "https://api.weibo.com/2/friendships/create.json";

        //取消关注
        public const string ROOTURL_DEL_FRIEND = "https://api.weibo.com/2/friendships/destroy.json";

        //当前用户收藏的微博列表 20
        public const string ROOTURL_CURRENT_FAVORITES = "https://api.weibo.com/2/favorites.json";

        //评论某条微博
        public const string ROOTURL_COMMENT_ONE_STATUS = "https://api.weibo.com/2/comments/create.json";

        //删除我发表的一条评论
        public const string ROOTURL_DELETE_ONE_COMMENT = "https://api.weibo.com/2/comments/destroy.json";

        //回复评论
        public const string ROOTURL_REPLY_ONE_STATUS = "https://api.weibo.com/2/comments/reply.json";

        //更新用户资料
        public const string ROOTURL_EDIT_BASEINFO = "https://api.weibo.com/2/account/profile/basic_update.json";

        //批量获取用户的微博数,count	1-100, 默认20，uids,
        public const string ROOTURL_USER_BATCH_STATUS = "https://api.weibo.com/2/statuses/timeline_batch.json";

        //微博周评论
        public const string ROOTURL_WEEKLY_COMMENTS = "https://api.weibo.com/2/statuses/hot/comments_weekly.json";

        //微博日转发
        public const string ROOTURL_DAILY_REPOST = "https://api.weibo.com/2/statuses/hot/repost_daily.json";

        //发私信
        public const string ROOTURL_SEND_DM = "https://api.weibo.com/2/direct_messages/new.json";

        //获取私信列表,按收到最近一次DM排，不含历史聊天记录
        public const string ROOTURL_DIRECTMESSAGE_USERLIST = "https://api.weibo.com/2/direct_messages/user_list.json";

        //获取聊天记录，with uid
        public const string ROOTURL_DIRECTMESSAGE_LIST = "https://api.weibo.com/2/direct_messages/conversation.json";

        //批量删除私信
        public const string ROOTURL_DELETE_BATCH_DIRECTMSG = "https://api.weibo.com/2/direct_messages/destroy_batch.json";
        public const string ROOTURL_DELETE_ONE_DIRECTMSG = "https://api.weibo.com/2/direct_messages/destroy.json";

        //获取关注组
        public const string ROOTURL_GROUP_LIST = "https://api.weibo.com/2/friendships/groups.json";

        //获取关注组里的微博，20
        public const string ROOTURL_GROUP_STATUS = "https://api.weibo.com/2/friendships/groups/timeline.json";


        /// <summary>
        /// This and ROOTURL_SET_COUNT sit on a different host from the other endpoints, so they
        /// cannot share a common root prefix with them.
        /// </summary>
        public const string ROOTURL_UNREAD_COUNT = "https://rm.api.weibo.com/2/remind/unread_count.json";
        public const string ROOTURL_SET_COUNT = "https://rm.api.weibo.com/2/remind/set_count.json";
        /// <summary>
        /// 批量获取指定的微博的评论数和转发数。
        /// </summary>
        public const string ROOTURL_COMMENT_REPOST_COUNT_ONESTATUS = "https://api.weibo.com/2/statuses/count.json";

        public const string ROOTURL_DELETE_STATUS = "https://api.weibo.com/2/statuses/destroy.json";

        //搜索微博返回的昵称提示
        public const string ROOTURL_USER_SEARCH_SUGGESTION = "https://api.weibo.com/2/search/suggestions/at_users.json";


        /// <summary>
        /// 编辑个人头像.
        /// </summary>
        public const string ROOTURL_USER_EDIT_AVATAR = "https://api.weibo.com/2/account/avatar/upload.json";
        //STATIC MAP API GOOGLE MAP services
        public const string ROOTURL_LOCATION_STATICIMAGE = "http://ditu.google.cn/staticmap";

        // jiepang API
        public const string ROOTURL_LOCATION_SERVICE = "http://api.jiepang.com/v1/locations/search";

        public const string ROOTURL_TOPIC_CHANNEL = "https://api.weibo.com/2/trends/statuses.json";

        /// <summary>
        /// These three use plain http on hosts outside the other API roots, and ROOTURL_AD_INFO is
        /// on a separate host from the channel and feedback addresses.
        /// </summary>
        public const string ROOTURL_CHANNEL_INFO = "http://appserver.example/v1/channelinfo";
        public const string ROOTURL_AD_INFO = "http://appserver-staging.example/v1/adinfo";
        public const string ROOTURL_FEEDBACK = "http://appserver.example/v1/feedback";
        #endregion
    }
}
