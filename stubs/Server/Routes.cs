// Stand-in for the microblog service and the app's other hosts: the routing table. Every host's
// paths are distinct, so requests are routed by path only (the app rewrites hosts to one base URL).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Server
{
    public partial class StandInServer
    {
        Dictionary<string, Func<Request, object>> _routes;
        Dictionary<string, Func<Request, object>> _prefixRoutes;

        void BuildRoutes()
        {
            var S = Store;
            _routes = new Dictionary<string, Func<Request, object>>
            {
                // sign-in: the password grant
                ["/oauth2/access_token"] = r =>
                {
                    var u = S.ByName(r["username"]);
                    // Only the username and password are checked, and any client credentials sent
                    // with the grant are ignored, whereas an OAuth 2.0 password grant on the real
                    // service also authenticates the client.
                    if (u == null || u.Password != r["password"]) throw new ApiError(21325, "用户名或密码错误");
                    var t = S.Grant(u);
                    long left = (long)(t.Expires - DateTimeOffset.Now).TotalSeconds;
                    return new JObject { ["access_token"] = t.Value, ["remind_in"] = left.ToString(), ["expires_in"] = left, ["uid"] = u.Id.ToString() };
                },

                // timelines
                ["/2/statuses/friends_timeline.json"] = r => Timeline(r, S.Live.Where(s => s.Uid == r.Me.Id || S.IsFollowing(r.Me.Id, s.Uid))),
                ["/2/statuses/bilateral_timeline.json"] = r => Timeline(r, S.Live.Where(s => s.Uid == r.Me.Id || S.IsFollowing(r.Me.Id, s.Uid) && S.IsFollowing(s.Uid, r.Me.Id))),
                // the unread mention count is cleared by remind/set_count, as for the other counters
                ["/2/statuses/mentions.json"] = r => StatusPage(r, "statuses", S.Live.Where(s => s.Uid != r.Me.Id && Mentions(s.Text, r.Me))),
                ["/2/statuses/user_timeline.json"] = r => { var u = UserArg(r, true); return Timeline(r, S.Live.Where(s => s.Uid == u.Id)); },
                ["/2/friendships/groups/timeline.json"] = r =>
                {
                    var g = S.Groups.FirstOrDefault(x => x.Id == r.Long("list_id") && x.Owner == r.Me.Id) ?? throw new ApiError(20603, "List does not exists!");
                    return Timeline(r, S.Live.Where(s => g.Members.Contains(s.Uid)));
                },
                ["/2/statuses/timeline_batch.json"] = r =>
                {
                    var uids = (r["uids"] ?? "").Split(',').Select(x => long.TryParse(x, out var v) ? v : 0).ToList();
                    return Timeline(r, S.Live.Where(s => uids.Contains(s.Uid)));
                },
                ["/2/statuses/hot/repost_daily.json"] = r => Hot(r, S.RepostsCount),
                ["/2/statuses/hot/comments_weekly.json"] = r => Hot(r, s => S.Comments.Count(c => c.StatusId == s.Id)),
                ["/2/trends/statuses.json"] = r => StatusPage(r, "statuses", S.Live.Where(s => s.Text.Contains("#" + r["trend"] + "#"))),

                // status writes
                ["/2/statuses/update.json"] = r => S.StatusJson(NewStatus(r, null), r.Me),
                ["/2/statuses/upload.json"] = r =>
                {
                    if (!r.Files.TryGetValue("pic", out var pic)) throw new ApiError(10016, "miss required parameter (pic)");
                    string pid = "pic" + S.NextId();
                    S.Pictures[pid] = pic;
                    return S.StatusJson(NewStatus(r, pid), r.Me);
                },
                ["/2/statuses/repost.json"] = r =>
                {
                    var target = StatusArg(r, "id");
                    long root = target.Root != 0 ? target.Root : target.Id;
                    var s = new Status { Id = S.NextId(), Uid = r.Me.Id, Text = string.IsNullOrEmpty(r["status"]) ? "转发微博" : r["status"], Created = DateTimeOffset.Now, RepostOf = target.Id, Root = root };
                    S.Statuses.Add(s);
                    S.Mention(s.Text, r.Me.Id, "mention_status");
                    int also = r.Int("comment_ori", r.Int("is_comment", 0));
                    if ((also & 1) != 0) AddComment(r.Me, target, s.Text, 0);
                    if ((also & 2) != 0 && (root != target.Id || (also & 1) == 0) && S.StatusById(root) != null) AddComment(r.Me, S.StatusById(root), s.Text, 0);
                    return S.StatusJson(s, r.Me);
                },
                ["/2/statuses/destroy.json"] = r =>
                {
                    var s = StatusArg(r, "id");
                    if (s.Uid != r.Me.Id) throw new ApiError(20102, "不是你的微博");
                    var json = S.StatusJson(s, r.Me);
                    s.Deleted = true;
                    S.Favorites.RemoveAll(f => f.StatusId == s.Id);
                    S.Comments.RemoveAll(c => c.StatusId == s.Id);
                    return json;
                },

                // comments and reposts of one status
                ["/2/comments/show.json"] = r => { var s = StatusArg(r, "id"); return CommentPage(r, S.Comments.Where(c => c.StatusId == s.Id)); },
                ["/2/comments/to_me.json"] = r =>
                {
                    S.Bump(r.Me.Id, "cmt", -S.UnreadOf(r.Me.Id, "cmt"));
                    var mine = S.Comments.Where(c => c.Uid == r.Me.Id).Select(c => c.Id).ToList();
                    return CommentPage(r, S.Comments.Where(c => c.Uid != r.Me.Id && (S.Statuses.First(s => s.Id == c.StatusId).Uid == r.Me.Id || mine.Contains(c.ReplyTo))));
                },
                ["/2/comments/create.json"] = r => S.CommentJson(AddComment(r.Me, StatusArg(r, "id"), r["comment"], 0), r.Me),
                ["/2/comments/reply.json"] = r =>
                {
                    var to = S.Comments.FirstOrDefault(c => c.Id == r.Long("cid")) ?? throw new ApiError(20201, "评论不存在");
                    return S.CommentJson(AddComment(r.Me, StatusArg(r, "id"), r["comment"], to.Id), r.Me);
                },
                ["/2/comments/destroy.json"] = r =>
                {
                    var c = S.Comments.FirstOrDefault(x => x.Id == r.Long("cid")) ?? throw new ApiError(20201, "评论不存在");
                    if (c.Uid != r.Me.Id && S.Statuses.First(s => s.Id == c.StatusId).Uid != r.Me.Id) throw new ApiError(20203, "不是你的评论");
                    var json = S.CommentJson(c, r.Me);
                    S.Comments.Remove(c);
                    return json;
                },
                ["/2/statuses/repost_timeline.json"] = r => { var s = StatusArg(r, "id"); return StatusPage(r, "reposts", S.Live.Where(x => x.RepostOf == s.Id || x.Root == s.Id)); },
                ["/2/statuses/count.json"] = r => new JArray((r["ids"] ?? "").Split(',').Select(x => S.StatusById(long.TryParse(x, out var v) ? v : 0)).Where(s => s != null)
                    .Select(s => new JObject { ["id"] = s.Id, ["idstr"] = s.Id.ToString(), ["comments"] = S.Comments.Count(c => c.StatusId == s.Id), ["reposts"] = S.RepostsCount(s), ["attitudes"] = 0 })),

                // favourites
                ["/2/favorites.json"] = r =>
                {
                    var all = S.Favorites.Where(f => f.Uid == r.Me.Id).OrderByDescending(f => f.Time).ToList();
                    int count = Count(r), page = r.Int("page", 1);
                    return new JObject { ["favorites"] = new JArray(all.Skip((page - 1) * count).Take(count).Select(f => S.FavoriteJson(S.StatusById(f.StatusId), f.Time, r.Me))), ["total_number"] = all.Count };
                },
                ["/2/favorites/create.json"] = r =>
                {
                    var s = StatusArg(r, "id");
                    if (S.Favorites.Any(f => f.Uid == r.Me.Id && f.StatusId == s.Id)) throw new ApiError(20704, "您已经收藏了此微博");
                    S.Favorites.Add((r.Me.Id, s.Id, DateTimeOffset.Now));
                    return S.FavoriteJson(s, DateTimeOffset.Now, r.Me);
                },
                ["/2/favorites/destroy.json"] = r =>
                {
                    var s = StatusArg(r, "id");
                    var f = S.Favorites.FirstOrDefault(x => x.Uid == r.Me.Id && x.StatusId == s.Id);
                    if (f.Uid == 0) throw new ApiError(20705, "还没收藏此微博");
                    S.Favorites.Remove(f);
                    return S.FavoriteJson(s, f.Time, r.Me);
                },

                // users and follows
                ["/2/users/show.json"] = r => S.UserJson(UserArg(r, false), r.Me),
                ["/2/users/show_batch.json"] = r => new JObject { ["users"] = new JArray((r["uids"] ?? "").Split(',').Select(x => S.ById(long.TryParse(x, out var v) ? v : 0)).Where(u => u != null).Select(u => S.UserJson(u, r.Me))) },
                ["/2/friendships/friends.json"] = r => { var u = UserArg(r, true); return UserPage(r, S.Follows.Where(f => f.From == u.Id).Reverse().Select(f => S.ById(f.To))); },
                ["/2/friendships/followers.json"] = r => { var u = UserArg(r, true); return UserPage(r, S.Follows.Where(f => f.To == u.Id).Reverse().Select(f => S.ById(f.From))); },
                ["/2/friendships/create.json"] = r =>
                {
                    var u = UserArg(r, false);
                    if (u.Id == r.Me.Id) throw new ApiError(20504, "不能关注自己");
                    if (S.IsFollowing(r.Me.Id, u.Id)) throw new ApiError(20506, "已经关注此用户");
                    S.Follows.Add((r.Me.Id, u.Id));
                    S.Bump(u.Id, "follower");
                    return S.UserJson(u, r.Me);
                },
                ["/2/friendships/destroy.json"] = r =>
                {
                    var u = UserArg(r, false);
                    if (!S.Follows.Remove((r.Me.Id, u.Id))) throw new ApiError(20522, "还未关注此用户");
                    return S.UserJson(u, r.Me);
                },
                ["/2/account/profile/basic_update.json"] = r =>
                {
                    string name = r["screen_name"];
                    if (!string.IsNullOrEmpty(name))
                    {
                        if (S.Users.Any(u => u != r.Me && string.Equals(u.ScreenName, name, StringComparison.OrdinalIgnoreCase))) throw new ApiError(10017, "昵称已被占用");
                        r.Me.ScreenName = name;
                    }
                    if (r["description"] != null) r.Me.Description = r["description"];
                    return S.UserJson(r.Me, r.Me);
                },
                ["/2/account/avatar/upload.json"] = r =>
                {
                    if (!r.Files.TryGetValue("image", out var image)) throw new ApiError(10016, "miss required parameter (image)");
                    r.Me.Avatar = image;
                    r.Me.AvatarVersion++;
                    return S.UserJson(r.Me, r.Me);
                },

                // direct messages
                ["/2/direct_messages/user_list.json"] = r =>
                {
                    var latest = S.Messages.Where(m => m.Sender == r.Me.Id || m.Recipient == r.Me.Id)
                        .GroupBy(m => m.Sender == r.Me.Id ? m.Recipient : m.Sender).Select(g => g.OrderBy(m => m.Id).Last()).OrderByDescending(m => m.Id).ToList();
                    int count = Count(r), cursor = (int)r.Long("cursor");
                    var page = latest.Skip(cursor).Take(count).Select(m =>
                    {
                        long other = m.Sender == r.Me.Id ? m.Recipient : m.Sender;
                        return new JObject
                        {
                            ["user"] = S.UserJson(S.ById(other), r.Me), ["direct_message"] = S.MessageJson(m, r.Me),
                            ["unread_count"] = S.Messages.Count(x => x.Sender == other && x.Recipient == r.Me.Id && !x.Read)
                        };
                    });
                    return new JObject { ["user_list"] = new JArray(page), ["next_cursor"] = cursor + count < latest.Count ? cursor + count : 0, ["previous_cursor"] = 0, ["total_number"] = latest.Count };
                },
                ["/2/direct_messages/conversation.json"] = r =>
                {
                    var u = UserArg(r, false);
                    var all = S.Messages.Where(m => m.Sender == r.Me.Id && m.Recipient == u.Id || m.Sender == u.Id && m.Recipient == r.Me.Id).ToList();
                    foreach (var m in all.Where(m => m.Recipient == r.Me.Id)) m.Read = true;
                    var page = Window(r, all, m => m.Id);
                    return new JObject { ["direct_messages"] = new JArray(page.Select(m => S.MessageJson(m, r.Me))), ["total_number"] = all.Count, ["previous_cursor"] = 0, ["next_cursor"] = 0 };
                },
                ["/2/direct_messages/new.json"] = r =>
                {
                    var u = UserArg(r, false);
                    if (string.IsNullOrEmpty(r["text"])) throw new ApiError(20008, "内容为空");
                    if (r["text"].Length > 300) throw new ApiError(20013, "私信内容超过300字");
                    var m = new Message { Id = S.NextId(), Sender = r.Me.Id, Recipient = u.Id, Text = r["text"], Created = DateTimeOffset.Now };
                    S.Messages.Add(m);
                    return S.MessageJson(m, r.Me);
                },
                ["/2/direct_messages/destroy.json"] = r =>
                {
                    var m = S.Messages.FirstOrDefault(x => x.Id == r.Long("id") && (x.Sender == r.Me.Id || x.Recipient == r.Me.Id)) ?? throw new ApiError(20101, "私信不存在");
                    S.Messages.Remove(m);
                    return S.MessageJson(m, r.Me);
                },
                ["/2/direct_messages/destroy_batch.json"] = r =>
                {
                    long other = r.Long("uid");
                    S.Messages.RemoveAll(m => m.Sender == r.Me.Id && m.Recipient == other || m.Sender == other && m.Recipient == r.Me.Id);
                    return new JObject { ["result"] = true };
                },

                // search
                ["/2/search/statuses.json"] = r => StatusPage(r, "statuses", S.Live.Where(s => Has(s.Text, r["q"]))),
                ["/2/search/topics.json"] = r => StatusPage(r, "statuses", S.Live.Where(s => Has(s.Text, "#" + r["q"] + "#") || Has(s.Text, r["q"]))),
                ["/2/search/users.json"] = r =>
                {
                    var all = S.Users.Where(u => Has(u.ScreenName, r["q"]) || Has(u.Description, r["q"])).ToList();
                    int count = Count(r), page = r.Int("page", 1);
                    return new JObject { ["users"] = new JArray(all.Skip((page - 1) * count).Take(count).Select(u => S.UserJson(u, r.Me))), ["total_number"] = all.Count };
                },
                ["/2/search/suggestions/at_users.json"] = r =>
                {
                    var pool = r["type"] == "1" ? S.Follows.Where(f => f.To == r.Me.Id).Select(f => f.From) : S.Follows.Where(f => f.From == r.Me.Id).Select(f => f.To);
                    return new JArray(pool.Select(S.ById).Where(u => Has(u.ScreenName, r["q"])).Take(10)
                        .Select(u => new JObject { ["uid"] = u.Id, ["nickname"] = u.ScreenName, ["remark"] = "" }));
                },

                // groups and unread counts
                ["/2/friendships/groups.json"] = r =>
                {
                    var lists = S.Groups.Where(g => g.Owner == r.Me.Id).ToList();
                    return new JObject { ["lists"] = new JArray(lists.Select(Store.GroupJson)), ["total_number"] = lists.Count };
                },
                ["/2/remind/unread_count.json"] = r =>
                {
                    var j = new JObject();
                    foreach (var k in Counters) j[k] = S.UnreadOf(r.Me.Id, k);
                    return j;
                },
                ["/2/remind/set_count.json"] = r =>
                {
                    string type = r["type"];
                    if (!Counters.Contains(type)) throw new ApiError(10017, "type 参数错误");
                    if (type == "dm") foreach (var m in S.Messages.Where(m => m.Recipient == r.Me.Id)) m.Read = true;
                    else S.Bump(r.Me.Id, type, -S.UnreadOf(r.Me.Id, type));
                    return new JObject { ["result"] = true };
                },

                // the app's own server: channels, ads, feedback
                ["/v1/channelinfo"] = r => new JObject
                {
                    ["response"] = new JArray(
                        Channel(1, "好友微博", "weibo", "", string.Join(",", S.Users.Select(u => u.Id))),
                        Channel(2, "热门转发", "repost", "", ""),
                        Channel(3, "热门评论", "comment", "", ""),
                        Channel(4, "晴天", "topic", "晴天", ""),
                        Channel(5, "官方博客", "web", "http://blog.example/", ""))
                },
                ["/v1/adinfo"] = r => new JObject { ["response"] = new JObject { ["bannerAD"] = new JArray(new JObject
                {
                    ["name"] = "Elnonix 微博客户端", ["url"] = "http://elnonix.example/",
                    ["image_small"] = Store.BaseUrl + "/channel/ad_small.jpg", ["image_large"] = Store.BaseUrl + "/channel/ad_large.jpg"
                }) } },
                ["/v1/feedback"] = r => { S.Feedback.Add(new Dictionary<string, string>(r.Args)); return new JObject { ["response"] = "ok" }; },

                // places and the map picture
                ["/v1/locations/search"] = r =>
                {
                    double lat = r.Double("lat"), lon = r.Double("lon");
                    return new JObject
                    {
                        ["items"] = new JArray(S.Places.Select(p => (p, d: Distance(lat, lon, p.Lat, p.Lon))).OrderBy(x => x.d).Take(10).Select(x => new JObject
                        {
                            ["guid"] = "place" + S.Places.IndexOf(x.p), ["name"] = x.p.Name, ["addr"] = x.p.Addr, ["tel"] = "",
                            ["lat"] = x.p.Lat.ToString(System.Globalization.CultureInfo.InvariantCulture), ["lon"] = x.p.Lon.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            ["dist"] = ((long)x.d).ToString(), ["categories"] = x.p.Category, ["link"] = S.BaseUrl + "/place/" + S.Places.IndexOf(x.p),
                            ["mayor_description"] = "", ["has_event"] = "false", ["has_surprise"] = "false", ["has_mayor_coupon"] = "false"
                        }))
                    };
                },
                ["/staticmap"] = r => S.BlankJpeg,
            };

            // pictures the server hands out: avatars (/avatar/50|180/<uid>_<version>.jpg), status pictures, channel icons
            Func<Request, object> picture = r => { lock (PictureRequests) PictureRequests.Add(r.Path); return S.Pictures.TryGetValue(Last(r.Path), out var b) ? b : null; };
            _prefixRoutes = new Dictionary<string, Func<Request, object>>
            {
                ["/avatar/"] = r => { var u = S.ById(long.TryParse(Last(r.Path).Split('_')[0], out var v) ? v : 0); return u == null ? null : u.Avatar ?? S.BlankJpeg; },
                ["/thumbnail/"] = picture, ["/bmiddle/"] = picture, ["/large/"] = picture, ["/wap690/"] = picture,
                ["/channel/"] = r => S.BlankJpeg,
            };
        }

        /// <summary>The paths of the status pictures asked for (which size a viewer took).</summary>
        public readonly List<string> PictureRequests = new List<string>();

        static readonly string[] Counters = { "status", "follower", "cmt", "dm", "mention_status", "mention_cmt", "group", "private_group", "notice", "invite", "badge", "photo", "msgbox" };

        // ---- helpers ----------------------------------------------------------------------------

        static string Last(string path) { var f = path.Substring(path.LastIndexOf('/') + 1); int dot = f.LastIndexOf('.'); return dot < 0 ? f : f.Substring(0, dot); }
        static bool Has(string text, string q) { return !string.IsNullOrEmpty(q) && text != null && text.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0; }
        static int Count(Request r) { return Math.Min(r.Int("count", 20), 200); }

        bool Mentions(string text, User u)
        {
            return Regex.Matches(text, @"@([\w\u4e00-\u9fa5-]+)").Cast<Match>().Any(m => string.Equals(m.Groups[1].Value, u.ScreenName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Newest first; since_id / max_id (empty or 0 = unbounded), count, page.</summary>
        static List<T> Window<T>(Request r, IEnumerable<T> items, Func<T, long> id)
        {
            long since = r.Long("since_id"), max = r.Long("max_id");
            int count = Count(r), page = r.Int("page", 1);
            return items.Where(x => (since == 0 || id(x) > since) && (max == 0 || id(x) <= max)).OrderByDescending(id).Skip((page - 1) * count).Take(count).ToList();
        }

        JObject StatusPage(Request r, string key, IEnumerable<Status> items)
        {
            var all = items.ToList();
            // Here previous_cursor and next_cursor are always 0 and hasvisible is always false, so
            // a client gets no cursor to follow, unlike the real timelines, which return the next
            // cursor; paging in this stub works only through since_id, max_id and page in Window.
            return new JObject
            {
                [key] = new JArray(Window(r, all, s => s.Id).Select(s => Store.StatusJson(s, r.Me))),
                ["total_number"] = all.Count, ["previous_cursor"] = 0, ["next_cursor"] = 0, ["hasvisible"] = false
            };
        }

        /// <summary>Timelines with feature: 1 originals, 2 with picture, 3 video, 4 music (no such statuses here).</summary>
        JObject Timeline(Request r, IEnumerable<Status> items)
        {
            string feature = r["feature"];
            return StatusPage(r, "statuses", items.Where(s => feature == "1" ? s.Root == 0 : feature == "2" ? s.Pic != null : feature != "3" && feature != "4"));
        }

        /// <summary>The 50 most reposted/commented statuses (at least one), then paged by id (the client pages with max_id).</summary>
        JArray Hot(Request r, Func<Status, int> score)
        {
            // The 50-status cap and the rule that a status must score at least one are set by this
            // stub; Window then pages only within those 50, so a max_id below the lowest of them
            // returns an empty array.
            var hot = Store.Live.Where(s => score(s) > 0).OrderByDescending(score).ThenByDescending(s => s.Id).Take(50);
            return new JArray(Window(r, hot, s => s.Id).Select(s => Store.StatusJson(s, r.Me)));
        }

        JObject CommentPage(Request r, IEnumerable<Comment> items)
        {
            var all = items.ToList();
            return new JObject { ["comments"] = new JArray(Window(r, all, c => c.Id).Select(c => Store.CommentJson(c, r.Me))), ["total_number"] = all.Count, ["previous_cursor"] = 0, ["next_cursor"] = 0 };
        }

        /// <summary>cursor = offset; next_cursor is 0 at the end.</summary>
        JObject UserPage(Request r, IEnumerable<User> items)
        {
            var all = items.ToList();
            int count = Count(r), cursor = (int)r.Long("cursor");
            return new JObject
            {
                ["users"] = new JArray(all.Skip(cursor).Take(count).Select(u => Store.UserJson(u, r.Me))),
                ["next_cursor"] = cursor + count < all.Count ? cursor + count : 0, ["previous_cursor"] = cursor, ["total_number"] = all.Count
            };
        }

        Status StatusArg(Request r, string key)
        {
            if (string.IsNullOrEmpty(r[key])) throw new ApiError(10016, "miss required parameter (" + key + ")");
            return Store.StatusById(r.Long(key)) ?? throw new ApiError(20101, "微博不存在");
        }

        /// <summary>The user named by uid or screen_name; the requester when neither is sent and mine is true.</summary>
        User UserArg(Request r, bool mine)
        {
            if (!string.IsNullOrEmpty(r["uid"])) return Store.ById(r.Long("uid")) ?? throw new ApiError(20003, "用户不存在");
            if (!string.IsNullOrEmpty(r["screen_name"])) return Store.ByScreenName(r["screen_name"]) ?? throw new ApiError(20003, "用户不存在");
            if (mine) return r.Me;
            throw new ApiError(10016, "miss required parameter (uid)");
        }

        Status NewStatus(Request r, string pic)
        {
            string text = r["status"];
            if (string.IsNullOrEmpty(text)) throw new ApiError(20008, "内容为空");
            var s = new Status { Id = Store.NextId(), Uid = r.Me.Id, Text = text, Pic = pic, Created = DateTimeOffset.Now };
            if (!string.IsNullOrEmpty(r["lat"]) && !string.IsNullOrEmpty(r["long"])) s.Geo = new[] { r.Double("lat"), r.Double("long") };
            Store.Statuses.Add(s);
            Store.Mention(text, r.Me.Id, "mention_status");
            return s;
        }

        Comment AddComment(User me, Status s, string text, long replyTo)
        {
            if (string.IsNullOrEmpty(text)) throw new ApiError(20008, "内容为空");
            var c = new Comment { Id = Store.NextId(), Uid = me.Id, StatusId = s.Id, Text = text, Created = DateTimeOffset.Now, ReplyTo = replyTo };
            Store.Comments.Add(c);
            var notify = new HashSet<long> { s.Uid };
            if (replyTo != 0) notify.Add(Store.Comments.First(x => x.Id == replyTo).Uid);
            foreach (var uid in notify.Where(u => u != me.Id)) Store.Bump(uid, "cmt");
            Store.Mention(text, me.Id, "mention_cmt");
            return c;
        }

        JObject Channel(int id, string name, string type, string description, string uids)
        {
            return new JObject
            {
                ["ad"] = "0", ["name"] = name, ["avatar"] = Store.BaseUrl + "/channel/" + id + ".jpg", ["filter"] = "",
                ["description"] = description, ["type"] = type, ["channel_id"] = id.ToString(), ["uids"] = uids
            };
        }

        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, a = Math.Pow(Math.Sin((lat2 - lat1) * r / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin((lon2 - lon1) * r / 2), 2);
            return 6371000 * 2 * Math.Asin(Math.Sqrt(a));
        }
    }
}
