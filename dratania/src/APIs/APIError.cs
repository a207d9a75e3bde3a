/*
 * Turns a parsed JSON reply into an error record. A reply counts as a failure when it has an
 * "error" key, and then its "error_code", "request" and "error" values are copied into string
 * properties. A static table maps error codes to message text and is built once, before the type
 * is first used. The JObject constructor swaps the server's "error" text for the table's message
 * when the code is listed. The static factory returns null for a reply without an "error" key,
 * while the GetStateCode overloads fill an existing record in place and return its state.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace dratania.APIs
{
    public class APIError
    {
        /// <summary>
        /// Callers must check for null, since a successful reply gives no record at all. An error
        /// reply goes through the JObject constructor, so the returned record's error text comes
        /// from the table whenever the code is listed.
        /// </summary>
        public static APIError GetAPIError(JObject rawData)
        {
            // A key that is present with a JSON null value yields a JValue of type Null, not a C#
            // null, so such a reply still counts as an error here.
            if (rawData["error"] == null)
            {
                return null;
            }
            else
            {
                return new APIError(rawData);
            }
        }

        /// <summary>
        /// Unlike the constructor, this overload keeps the server's own "error" text and skips the
        /// table lookup. On a Completed reply only StateCode is written, so values from an earlier
        /// error call stay in the other properties.
        /// </summary>
        public APIError.StateAPI GetStateCode(JObject rawData)
        {
            if (rawData["error"] == null)
            {
                this.StateCode = APIError.StateAPI.Completed;
            }
            else
            {
                // Once "error" is present, "error_code" and "request" must also be present; a
                // missing key gives a null token, and calling ToString on it throws a
                // NullReferenceException.
                this.error_code = rawData["error_code"].ToString();
                this.request = rawData["request"].ToString();
                this.error = rawData["error"].ToString();
                this.StateCode = APIError.StateAPI.Error;
            }
            return this.StateCode;
        }

        /// <summary>
        /// Unlike the JObject overload, a JArray reply counts as success without being indexed; an
        /// object is an error when it has an "error" key, as in the JObject overload.
        /// </summary>
        public APIError.StateAPI GetStateCode(JToken rawData)
        {
            // The JArray check must come first: indexing a JArray with a string key throws, and
            // the short-circuit keeps that from happening.
            if (rawData is JArray || rawData["error"] == null)
            {
                this.StateCode = APIError.StateAPI.Completed;
            }
            else
            {
                // Only JArray is exempt from indexing, so a bare JValue reply (such as a plain
                // string) throws at the condition above instead of reaching here. An object
                // missing "error_code" or "request" throws here, as in the JObject overload.
                this.error_code = rawData["error_code"].ToString();
                this.request = rawData["request"].ToString();
                this.error = rawData["error"].ToString();
                this.StateCode = APIError.StateAPI.Error;
            }
            return this.StateCode;
        }

        /// <summary>
        /// Only Error and Completed are assigned in this class. Error is the zero value, so a
        /// record made by the parameterless constructor reports Error until a GetStateCode call
        /// runs.
        /// </summary>
        public enum StateAPI
        {
            Error,
            NoData,
            Completed,
            None
        }

        /// <summary>
        /// Keys are error codes in the string form that ToString gives for the reply's "error_code"
        /// token. For example, a JSON integer 20003 becomes "20003" and matches the entry added
        /// below.
        /// </summary>
        public static Dictionary<string, string> ERROR_DICTIONARY;

        /// <summary>
        /// All three strings stay null and StateCode stays Error until one of the GetStateCode
        /// overloads fills them from a reply.
        /// </summary>
        public APIError()
        {
        }

        /// <summary>
        /// Runs once, before the first access to any static or instance member. Dictionary.Add
        /// throws on a duplicate key, so each code may appear only once here. A repeated code would
        /// make type initialization fail, and every later use of the class would throw
        /// TypeInitializationException. Different codes may share the same text, as 21316 and 21317
        /// do.
        /// </summary>
        static APIError()
        {
            ERROR_DICTIONARY = new Dictionary<string, string>();
            ERROR_DICTIONARY.Add("10001", "系统错误");
            ERROR_DICTIONARY.Add("10002", "服务端资源不可用");
            ERROR_DICTIONARY.Add("10003", "远程服务出错");
            ERROR_DICTIONARY.Add("10005", "该资源需要appkey拥有更高级的授权");
            ERROR_DICTIONARY.Add("10006", "缺少 source参数(appkey)");
            ERROR_DICTIONARY.Add("10007", "不支持的 MediaType");
            ERROR_DICTIONARY.Add("10008", "错误:参数错误");
            ERROR_DICTIONARY.Add("10009", "任务过多，系统繁忙");
            ERROR_DICTIONARY.Add("10010", "任务超时");
            ERROR_DICTIONARY.Add("10011", "RPC错误");
            ERROR_DICTIONARY.Add("10012", "非法请求");
            ERROR_DICTIONARY.Add("10013", "不合法的微博用户");
            ERROR_DICTIONARY.Add("10014", "第三方应用访问api接口权限受限制");
            ERROR_DICTIONARY.Add("10016", "错误:缺失必选参数");
            ERROR_DICTIONARY.Add("10017", "错误:参数值非法");
            ERROR_DICTIONARY.Add("10018", "请求长度超过限制");
            ERROR_DICTIONARY.Add("10020", "接口不存在");
            ERROR_DICTIONARY.Add("10021", "请求的HTTP METHOD不支持");
            ERROR_DICTIONARY.Add("10022", "IP请求超过上限");
            ERROR_DICTIONARY.Add("10023", "用户请求超过上限");
            ERROR_DICTIONARY.Add("10024", "用户请求接口%s超过上限");
            ERROR_DICTIONARY.Add("10025", "内部接口参数错误");

            // The order of insertion has no effect on lookup. The entries are simply grouped by
            // their leading digits, starting with the 1xxxx block above and continuing into 2xxxx
            // here.
            ERROR_DICTIONARY.Add("20001", "IDS参数为空");
            ERROR_DICTIONARY.Add("20002", "uid参数为空");
            ERROR_DICTIONARY.Add("20003", "用户不存在");
            ERROR_DICTIONARY.Add("20005", "不支持的图片类型,仅仅支持JPG,GIF,PNG");
            ERROR_DICTIONARY.Add("20006", "图片太大");
            ERROR_DICTIONARY.Add("20007", "请确保使用multpart上传了图片");
            ERROR_DICTIONARY.Add("20008", "内容为空");
            ERROR_DICTIONARY.Add("20009", "id列表太长了");
            ERROR_DICTIONARY.Add("20012", "输入文字太长，请确认不超过140个字符");
            ERROR_DICTIONARY.Add("20013", "输入文字太长，请确认不超过300个字符");
            ERROR_DICTIONARY.Add("20014", "传入参数有误，请再调用一次");
            ERROR_DICTIONARY.Add("20016", "发微博太多啦，休息一会儿吧");
            ERROR_DICTIONARY.Add("20017", "你刚刚已经发送过相似内容了哦，先休息一会吧");
            ERROR_DICTIONARY.Add("20019", "不要太贪心哦，发一次就够啦");
            ERROR_DICTIONARY.Add("20023", "很抱歉，此功能暂时无法使用，如需帮助请联系@微博客服者致电客服电话400 690 0000");
            ERROR_DICTIONARY.Add("20031", "需要弹出验证码");
            ERROR_DICTIONARY.Add("20032", "微博发布成功。目前服务器数据同步可能会有延迟，请耐心等待1-2分钟。谢谢");
            ERROR_DICTIONARY.Add("20033", "登陆状态异常");

            ERROR_DICTIONARY.Add("20101", "不存在的微博");
            ERROR_DICTIONARY.Add("20102", "不是你发布的微博");
            ERROR_DICTIONARY.Add("20103", "不能转发自己的微博");
            ERROR_DICTIONARY.Add("20109", "微博 id为空");
            ERROR_DICTIONARY.Add("20111", "不能发布相同的微博");
            ERROR_DICTIONARY.Add("20112", "由于作者隐私设置，你没有权限查看此微博");
            ERROR_DICTIONARY.Add("20114", "标签名太长");
            ERROR_DICTIONARY.Add("20115", "标签不存在");
            ERROR_DICTIONARY.Add("20116", "标签已存在");
            ERROR_DICTIONARY.Add("20117", "最多200个标签");
            ERROR_DICTIONARY.Add("20118", "最多5个标签");
            ERROR_DICTIONARY.Add("20119", "标签搜索失败");
            ERROR_DICTIONARY.Add("20120", "由于作者设置了可见性，你没有权限转发此微博");
            ERROR_DICTIONARY.Add("20121", "visible参数非法");
            ERROR_DICTIONARY.Add("20122", "应用不存在");
            ERROR_DICTIONARY.Add("20123", "最多屏蔽200个应用");
            ERROR_DICTIONARY.Add("20124", "最多屏蔽500条微博");
            ERROR_DICTIONARY.Add("20125", "没有屏蔽过此应用");
            ERROR_DICTIONARY.Add("20126", "不能屏蔽新浪应用");
            ERROR_DICTIONARY.Add("20127", "已添加了此屏蔽");
            ERROR_DICTIONARY.Add("20128", "删除屏蔽失败");
            ERROR_DICTIONARY.Add("20129", "没有屏蔽任何应用");

            ERROR_DICTIONARY.Add("20201", "不存在的微博评论");
            ERROR_DICTIONARY.Add("20203", "不是你发布的评论");
            ERROR_DICTIONARY.Add("20204", "评论ID为空");
            ERROR_DICTIONARY.Add("20206", "作者只允许关注用户评论");
            ERROR_DICTIONARY.Add("20207", "作者只允许可信用户评论");

            ERROR_DICTIONARY.Add("20401", "域名不存在");
            ERROR_DICTIONARY.Add("20402", "verifier错误");
            ERROR_DICTIONARY.Add("20403", "屏蔽用户列表中存在此uid");
            ERROR_DICTIONARY.Add("20404", "屏蔽用户列表中不存在此uid");
            ERROR_DICTIONARY.Add("20405", "uid对应用户不是登录用户的好友");
            ERROR_DICTIONARY.Add("20406", "屏蔽用户个数超出上限");
            ERROR_DICTIONARY.Add("20407", "没有合适的uid");
            ERROR_DICTIONARY.Add("20408", "从feed屏蔽列表中，处理用户失败");

            ERROR_DICTIONARY.Add("20501", "错误:source_user 或者target_user用户不存在");
            ERROR_DICTIONARY.Add("20502", "必须输入目标用id或者 screen_name");
            ERROR_DICTIONARY.Add("20503", "关系错误，user_id必须是你关注的用户");
            ERROR_DICTIONARY.Add("20504", "你不能关注自己");
            ERROR_DICTIONARY.Add("20505", "加关注请求超过上限");
            ERROR_DICTIONARY.Add("20506", "已经关注此用户");
            ERROR_DICTIONARY.Add("20507", "需要输入验证码");
            ERROR_DICTIONARY.Add("20508", "根据对方的设置，你不能进行此操作");
            ERROR_DICTIONARY.Add("20509", "悄悄关注个数到达上限");
            ERROR_DICTIONARY.Add("20510", "不是悄悄关注人");
            ERROR_DICTIONARY.Add("20511", "已经悄悄关注此用户");
            ERROR_DICTIONARY.Add("20512", "你已经把此用户加入黑名单，加关注前请先解除");
            ERROR_DICTIONARY.Add("20513", "你的关注人数已达上限");
            ERROR_DICTIONARY.Add("20522", "还未关注此用户");
            ERROR_DICTIONARY.Add("20523", "还不是粉丝");

            ERROR_DICTIONARY.Add("20601", "列表名太长，请确保输入的文本不超过10个字符");
            ERROR_DICTIONARY.Add("20602", "列表描叙太长，请确保输入的文本不超过70个字符");
            ERROR_DICTIONARY.Add("20603", "列表不存在");
            ERROR_DICTIONARY.Add("20604", "不是对象所属者");
            ERROR_DICTIONARY.Add("20605", "列表名或描叙不合法");
            ERROR_DICTIONARY.Add("20606", "记录已存在");
            ERROR_DICTIONARY.Add("20607", "错误:数据库错误，请联系系统管理员");
            ERROR_DICTIONARY.Add("20608", "列表名冲突");
            ERROR_DICTIONARY.Add("20610", "目前不支持私有分组");
            ERROR_DICTIONARY.Add("20611", "创建list失败");
            ERROR_DICTIONARY.Add("20612", "目前只支持私有分组");
            ERROR_DICTIONARY.Add("20613", "错误:不能创建更多的列表");
            ERROR_DICTIONARY.Add("20614", "已拥有列表上下，请参考API文档");
            ERROR_DICTIONARY.Add("20615", "成员上线，请参考API文档");
            ERROR_DICTIONARY.Add("20616", "不支持的分组类型");
            ERROR_DICTIONARY.Add("20617", "最大返回300条");
            ERROR_DICTIONARY.Add("20618", "uid 不在列表中");

            ERROR_DICTIONARY.Add("20701", "不能提交相同的标签");
            ERROR_DICTIONARY.Add("20702", "最多两个标签");
            ERROR_DICTIONARY.Add("20704", "您已经收藏了此微博");
            ERROR_DICTIONARY.Add("20705", "此微博不是您的收藏");
            ERROR_DICTIONARY.Add("20706", "操作失败");

            ERROR_DICTIONARY.Add("20801", "trend_name是空值");
            ERROR_DICTIONARY.Add("20802", "trend_id是空值");

            ERROR_DICTIONARY.Add("21001", "标签参数为空");
            ERROR_DICTIONARY.Add("21002", "标签名太长，请确保每个标签名不超过14个字.");

            ERROR_DICTIONARY.Add("21103", "该用户已经绑定手机");
            ERROR_DICTIONARY.Add("21104", "verifier错误");
            ERROR_DICTIONARY.Add("21105", "你的手机号近期频繁绑定过多个帐号，如果想要继续绑定此帐号，请拨打客服电话400 690 0000申请绑定");
            ERROR_DICTIONARY.Add("21108", "原始密码错误");
            ERROR_DICTIONARY.Add("21109", "新密码错误");
            ERROR_DICTIONARY.Add("21110", "此用户暂时没有绑定手机");
            ERROR_DICTIONARY.Add("21113", "教育信息不存在");
            ERROR_DICTIONARY.Add("21115", "职业信息不存在");
            ERROR_DICTIONARY.Add("21117", "此用户没有qq信息");
            ERROR_DICTIONARY.Add("21120", "此用户没有微号信息");
            ERROR_DICTIONARY.Add("21121", "此微号已经存在");

            ERROR_DICTIONARY.Add("21301", "认证失败");
            ERROR_DICTIONARY.Add("21302", "用户名或密码不正确");
            ERROR_DICTIONARY.Add("21303", "用户名密码认证超过请求限制");
            ERROR_DICTIONARY.Add("21304", "版本号错误");
            ERROR_DICTIONARY.Add("21305", "缺少必要的参数");
            ERROR_DICTIONARY.Add("21306", "Oauth参数被拒绝");
            ERROR_DICTIONARY.Add("21307", "时间戳不正确");
            ERROR_DICTIONARY.Add("21308", "nonce参数已经被使用");
            ERROR_DICTIONARY.Add("21309", "签名算法不支持");
            ERROR_DICTIONARY.Add("21310", "签名值不合法");
            ERROR_DICTIONARY.Add("21311", "consumer_key不存在");
            ERROR_DICTIONARY.Add("21312", "consumer_key不合法");
            ERROR_DICTIONARY.Add("21313", "consumer_key缺失");
            ERROR_DICTIONARY.Add("21314", "Token已经被使用");
            ERROR_DICTIONARY.Add("21315", "Token已经过期");
            ERROR_DICTIONARY.Add("21316", "Token不合法");
            ERROR_DICTIONARY.Add("21317", "Token不合法");
            ERROR_DICTIONARY.Add("21318", "Pin码认证失败");
            ERROR_DICTIONARY.Add("21319", "授权关系已经被解除");
            ERROR_DICTIONARY.Add("21320", "不支持的协议");
            ERROR_DICTIONARY.Add("21321", "未审核的应用使用人数超过限制");
            ERROR_DICTIONARY.Add("21322", "重定向地址不匹配");
            ERROR_DICTIONARY.Add("21323", "请求不合法");
            ERROR_DICTIONARY.Add("21324", "client_id或client_secret参数无效");
            ERROR_DICTIONARY.Add("21325", "用户名或密码错误");
            ERROR_DICTIONARY.Add("21326", "客户端没有权限");
            ERROR_DICTIONARY.Add("21327", "token过期");
            ERROR_DICTIONARY.Add("21328", "不支持的 GrantType");
            ERROR_DICTIONARY.Add("21329", "不支持的 ResponseType");
            ERROR_DICTIONARY.Add("21330", "用户或授权服务器拒绝授予数据访问权限");
            ERROR_DICTIONARY.Add("21331", "服务暂时无法访问");
            ERROR_DICTIONARY.Add("21332", "access_token 无效");
            ERROR_DICTIONARY.Add("21333", "禁止使用此认证方式");
            ERROR_DICTIONARY.Add("21409", "非法字符");
        }

        /// <summary>
        /// Sets StateCode to Error without checking the reply, so it should only get replies that
        /// hold "error", "error_code" and "request"; a missing key throws at the matching ToString
        /// call. For example, given {"error":"x","error_code":20003,"request":"/r"}, error_code
        /// becomes "20003", and error is replaced with that code's table text. A code of 99999 is
        /// not in the table, so error stays "x".
        /// </summary>
        public APIError(JObject rawData)
        {
            this.error_code = rawData["error_code"].ToString();
            this.request = rawData["request"].ToString();
            this.error = rawData["error"].ToString();
            this.StateCode = APIError.StateAPI.Error;

            // When the code is not listed, the server's text read just above is kept unchanged.
            if (ERROR_DICTIONARY.Count > 0 && ERROR_DICTIONARY.ContainsKey(this.error_code))
            {
                this.error = ERROR_DICTIONARY[this.error_code];
            }
        }

        /// <summary>
        /// Stored as text rather than a number so it can be used directly as a key into
        /// ERROR_DICTIONARY.
        /// </summary>
        public string error_code { get; set; }

        public string request { get; set; }

        /// <summary>
        /// After the JObject constructor this holds the table message for a listed code, or the
        /// server's text otherwise. After GetStateCode it always holds the server's text.
        /// </summary>
        public string error { get; set; }

        /// <summary>
        /// Overwritten on every GetStateCode call, while the other properties change only on an
        /// error reply.
        /// </summary>
        public APIError.StateAPI StateCode { get; set; }
    }
}
