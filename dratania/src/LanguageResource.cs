namespace dratania
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCodeAttribute()]
    public class LanguageResource
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LanguageResource()
        {
        }

        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("dratania.LanguageResource", typeof(LanguageResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   查找类似 账号设置 的本地化字符串。
        /// </summary>
        public static string account_title
        {
            get
            {
                return ResourceManager.GetString("account_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 账号设置 的本地化字符串。
        /// </summary>
        public static string add_account_title
        {
            get
            {
                return ResourceManager.GetString("add_account_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 公共微博 的本地化字符串。
        /// </summary>
        public static string all_weibo_title
        {
            get
            {
                return ResourceManager.GetString("all_weibo_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 gg qqq的本地化字符串。
        /// </summary>
        public static string asfd
        {
            get
            {
                return ResourceManager.GetString("asfd", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 双向关注的本地化字符串。
        /// </summary>
        public static string bilateral_weibo_tiltle
        {
            get
            {
                return ResourceManager.GetString("bilateral_weibo_tiltle", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 官方博客 的本地化字符串。
        /// </summary>
        public static string blog_title
        {
            get
            {
                return ResourceManager.GetString("blog_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 相机 的本地化字符串。
        /// </summary>
        public static string camera_title
        {
            get
            {
                return ResourceManager.GetString("camera_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 取消收藏 的本地化字符串。
        /// </summary>
        public static string cancel_favorite_title
        {
            get
            {
                return ResourceManager.GetString("cancel_favorite_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 频道 的本地化字符串。
        /// </summary>
        public static string channel_title
        {
            get
            {
                return ResourceManager.GetString("channel_title", resourceCulture);
            }
        }

        public static string clearcache_title
        {
            get
            {
                return ResourceManager.GetString("clearcache_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 评论 的本地化字符串。
        /// </summary>
        public static string comment_title
        {
            get
            {
                return ResourceManager.GetString("comment_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 全文复制 的本地化字符串。
        /// </summary>
        public static string copy_all_title
        {
            get
            {
                return ResourceManager.GetString("copy_all_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 原文复制 的本地化字符串。
        /// </summary>
        public static string copy_retweeted_title
        {
            get
            {
                return ResourceManager.GetString("copy_retweeted_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 复制 的本地化字符串。
        /// </summary>
        public static string copy_status_title
        {
            get
            {
                return ResourceManager.GetString("copy_status_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 复制文本 的本地化字符串。
        /// </summary>
        public static string copy_title
        {
            get
            {
                return ResourceManager.GetString("copy_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 删除账号 的本地化字符串。
        /// </summary>
        public static string delete_account_title
        {
            get
            {
                return ResourceManager.GetString("delete_account_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 删除全部 的本地化字符串。
        /// </summary>
        public static string delete_all_title
        {
            get
            {
                return ResourceManager.GetString("delete_all_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 删除成功 的本地化字符串。
        /// </summary>
        public static string delete_success_title
        {
            get
            {
                return ResourceManager.GetString("delete_success_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 删除 的本地化字符串。
        /// </summary>
        public static string delete_title
        {
            get
            {
                return ResourceManager.GetString("delete_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 简介 的本地化字符串。
        /// </summary>
        public static string description_title
        {
            get
            {
                return ResourceManager.GetString("description_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 详细信息 的本地化字符串。
        /// </summary>
        public static string detail_title
        {
            get
            {
                return ResourceManager.GetString("detail_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 微博私信 的本地化字符串。
        /// </summary>
        public static string dm_title
        {
            get
            {
                return ResourceManager.GetString("dm_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 草稿箱 的本地化字符串。
        /// </summary>
        public static string draft_title
        {
            get
            {
                return ResourceManager.GetString("draft_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 邮箱 的本地化字符串。
        /// </summary>
        public static string email_title
        {
            get
            {
                return ResourceManager.GetString("email_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 收藏成功 的本地化字符串。
        /// </summary>
        public static string favorite_success_title
        {
            get
            {
                return ResourceManager.GetString("favorite_success_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 我的收藏 的本地化字符串。
        /// </summary>
        public static string favorites_title
        {
            get
            {
                return ResourceManager.GetString("favorites_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 反馈 的本地化字符串。
        /// </summary>
        public static string feedback_title
        {
            get
            {
                return ResourceManager.GetString("feedback_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 +关注 的本地化字符串。
        /// </summary>
        public static string follow_title
        {
            get
            {
                return ResourceManager.GetString("follow_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 粉丝 的本地化字符串。
        /// </summary>
        public static string followers_title
        {
            get
            {
                return ResourceManager.GetString("followers_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 关注列表 的本地化字符串。
        /// </summary>
        public static string following_user_title
        {
            get
            {
                return ResourceManager.GetString("following_user_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 @我的 的本地化字符串。
        /// </summary>
        public static string forward_title
        {
            get
            {
                return ResourceManager.GetString("forward_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 我的群组 的本地化字符串。
        /// </summary>
        public static string groups_title
        {
            get
            {
                return ResourceManager.GetString("groups_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 高质量 的本地化字符串。
        /// </summary>
        public static string high_title {
            get {
                return ResourceManager.GetString("high_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 详情 的本地化字符串。
        /// </summary>
        public static string info_title
        {
            get
            {
                return ResourceManager.GetString("info_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 正在加载请稍候 的本地化字符串。
        /// </summary>
        public static string loading_title
        {
            get
            {
                return ResourceManager.GetString("loading_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 低质量 的本地化字符串。
        /// </summary>
        public static string low_title
        {
            get
            {
                return ResourceManager.GetString("low_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 标准质量 的本地化字符串。
        /// </summary>
        public static string medium_title
        {
            get
            {
                return ResourceManager.GetString("medium_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 姓名 的本地化字符串。
        /// </summary>
        public static string name_title
        {
            get
            {
                return ResourceManager.GetString("name_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 新的私信 的本地化字符串。
        /// </summary>
        public static string newdm_title
        {
            get
            {
                return ResourceManager.GetString("newdm_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 写微博 的本地化字符串。
        /// </summary>
        public static string newweibo_title
        {
            get
            {
                return ResourceManager.GetString("newweibo_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 找人 的本地化字符串。
        /// </summary>
        public static string people_title
        {
            get
            {
                return ResourceManager.GetString("people_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 从开始屏幕卸载磁贴 的本地化字符串。
        /// </summary>
        public static string pincancel_title
        {
            get
            {
                return ResourceManager.GetString("pincancel_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 固定到开始屏幕 的本地化字符串。
        /// </summary>
        public static string pinstart_title
        {
            get
            {
                return ResourceManager.GetString("pinstart_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 管理固定磁贴 的本地化字符串。
        /// </summary>
        public static string pintostart_new_title
        {
            get
            {
                return ResourceManager.GetString("pintostart_new_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 我的资料 的本地化字符串。
        /// </summary>
        public static string profile_title
        {
            get
            {
                return ResourceManager.GetString("profile_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 @我的· 最近 的本地化字符串。
        /// </summary>
        public static string recent_at_title
        {
            get
            {
                return ResourceManager.GetString("recent_at_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 刷新 的本地化字符串。
        /// </summary>
        public static string refresh_title
        {
            get
            {
                return ResourceManager.GetString("refresh_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 回复 的本地化字符串。
        /// </summary>
        public static string reply_title
        {
            get
            {
                return ResourceManager.GetString("reply_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 转发 的本地化字符串。
        /// </summary>
        public static string repost_title
        {
            get
            {
                return ResourceManager.GetString("repost_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 保存 的本地化字符串。
        /// </summary>
        public static string save_title
        {
            get
            {
                return ResourceManager.GetString("save_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 DreamScreen 的本地化字符串。
        /// </summary>
        public static string sddei
        {
            get
            {
                return ResourceManager.GetString("sddei", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 搜索 的本地化字符串。
        /// </summary>
        public static string search_title
        {
            get
            {
                return ResourceManager.GetString("search_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 发送成功 的本地化字符串。
        /// </summary>
        public static string send_success_title
        {
            get
            {
                return ResourceManager.GetString("send_success_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 发送 的本地化字符串。
        /// </summary>
        public static string send_title
        {
            get
            {
                return ResourceManager.GetString("send_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 设置 的本地化字符串。
        /// </summary>
        public static string setting_title
        {
            get
            {
                return ResourceManager.GetString("setting_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 站内消息 的本地化字符串。
        /// </summary>
        public static string sms_title
        {
            get
            {
                return ResourceManager.GetString("sms_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 主题 的本地化字符串。
        /// </summary>
        public static string theme_title
        {
            get
            {
                return ResourceManager.GetString("theme_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 会员中心 的本地化字符串。
        /// </summary>
        public static string title01_homepage
        {
            get
            {
                return ResourceManager.GetString("title01_homepage", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 担保提现 的本地化字符串。
        /// </summary>
        public static string title02_homepage
        {
            get
            {
                return ResourceManager.GetString("title02_homepage", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 天天宝奖 的本地化字符串。
        /// </summary>
        public static string title03_homepage
        {
            get
            {
                return ResourceManager.GetString("title03_homepage", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 话题 的本地化字符串。
        /// </summary>
        public static string topic_title
        {
            get
            {
                return ResourceManager.GetString("topic_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 取消关注 的本地化字符串。
        /// </summary>
        public static string unfavorites_title
        {
            get
            {
                return ResourceManager.GetString("unfavorites_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 认证 的本地化字符串。
        /// </summary>
        public static string verified_title
        {
            get
            {
                return ResourceManager.GetString("verified_title", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 主页 的本地化字符串。
        /// </summary>
        public static string weibo_title
        {
            get
            {
                return ResourceManager.GetString("weibo_title", resourceCulture);
            }
        }
    }
}
