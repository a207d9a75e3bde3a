// Stand-in for the microblog service and the app's other hosts: the in-memory store (users, tokens,
// statuses, comments, favourites, follows, groups, direct messages, unread counts, pictures,
// feedback, places) and the JSON shapes the app's parsers read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Server
{
    public class User
    {
        public long Id;
        public string Name, Password, ScreenName, Gender, Province, City, Location, Description, Url, VerifiedReason;
        public bool Verified;
        public int AvatarVersion = 1;
        public DateTimeOffset Created;
        public byte[] Avatar;
    }

    public class Token
    {
        public string Value;
        public long Uid;
        public DateTimeOffset Expires;
    }

    public class Status
    {
        public long Id, Uid;
        public string Text, Source = Store.SourceAnchor, Pic;
        public DateTimeOffset Created;
        public double[] Geo;
        public long RepostOf, Root; // direct target and root original of a repost, 0 if original
        public bool Deleted;
    }

    public class Comment
    {
        public long Id, Uid, StatusId, ReplyTo;
        public string Text;
        public DateTimeOffset Created;
    }

    public class Message
    {
        public long Id, Sender, Recipient;
        public string Text;
        public DateTimeOffset Created;
        public bool Read;
    }

    public class Group
    {
        public long Id, Owner;
        public string Name;
        public List<long> Members = new List<long>();
    }

    public class Place
    {
        public string Name, Addr, Category;
        public double Lat, Lon;
    }

    /// <summary>API error: answered as {"error":..., "error_code":..., "request":...}.</summary>
    public class ApiError : Exception
    {
        public int Code;
        public ApiError(int code, string message) : base(message) { Code = code; }
    }

    public class Store
    {
        public const string SourceAnchor = "<a href=\"http://app.example\" rel=\"nofollow\">Windows Phone</a>";
        public static readonly TimeSpan TokenLifetime = TimeSpan.FromSeconds(157679999);

        public string BaseUrl;
        public readonly List<User> Users = new List<User>();
        public readonly List<Token> Tokens = new List<Token>();
        public readonly List<Status> Statuses = new List<Status>();
        public readonly List<Comment> Comments = new List<Comment>();
        public readonly List<Message> Messages = new List<Message>();
        public readonly List<Group> Groups = new List<Group>();
        public readonly List<Place> Places = new List<Place>();
        public readonly List<(long From, long To)> Follows = new List<(long, long)>();        // oldest first
        public readonly List<(long Uid, long StatusId, DateTimeOffset Time)> Favorites = new List<(long, long, DateTimeOffset)>();
        public readonly Dictionary<long, Dictionary<string, int>> Unread = new Dictionary<long, Dictionary<string, int>>();
        public readonly Dictionary<string, byte[]> Pictures = new Dictionary<string, byte[]>();
        public readonly List<Dictionary<string, string>> Feedback = new List<Dictionary<string, string>>();
        public readonly byte[] BlankJpeg;

        long _nextId = 3500000000000000, _nextGroupId = 201200000000;

        public Store(string baseUrl)
        {
            BaseUrl = baseUrl;
            BlankJpeg = ReadResource("blank.jpg");
            foreach (var line in System.Text.Encoding.UTF8.GetString(ReadResource("places.txt")).Split('\n'))
            {
                var f = line.Trim().Split('|');
                if (f.Length == 5 && !line.StartsWith("#"))
                    Places.Add(new Place { Name = f[0], Addr = f[1], Lat = double.Parse(f[2], CultureInfo.InvariantCulture), Lon = double.Parse(f[3], CultureInfo.InvariantCulture), Category = f[4] });
            }
            var seed = (JArray)JObject.Parse(System.Text.Encoding.UTF8.GetString(ReadResource("users.json")))["users"];
            var now = DateTimeOffset.Now;
            long uid = 1000001;
            foreach (var u in seed)
                Users.Add(new User
                {
                    Id = uid++, Name = (string)u["name"], Password = (string)u["password"], ScreenName = (string)u["screen_name"],
                    Gender = (string)u["gender"], Province = (string)u["province"], City = (string)u["city"], Location = (string)u["location"],
                    Description = (string)u["description"], Url = (string)u["url"], Verified = (bool)u["verified"],
                    VerifiedReason = (string)u["verified_reason"], Created = now.AddDays(-400)
                });
            foreach (var u in seed)
            {
                var me = ByName((string)u["name"]);
                foreach (var f in u["follows"]) Follows.Add((me.Id, ByName((string)f).Id));
                foreach (JProperty g in u["groups"])
                    Groups.Add(new Group { Id = _nextGroupId++, Owner = me.Id, Name = g.Name, Members = g.Value.Select(m => ByName((string)m).Id).ToList() });
            }
            // seed statuses round-robin, oldest first, ten minutes apart
            var texts = seed.Select(u => (User: ByName((string)u["name"]), Texts: u["statuses"].Select(t => (string)t).ToList())).ToList();
            var order = new List<(User, string)>();
            for (int i = 0; texts.Any(t => t.Texts.Count > i); i++)
                foreach (var t in texts.Where(t => t.Texts.Count > i)) order.Add((t.User, t.Texts[i]));
            for (int i = 0; i < order.Count; i++)
            {
                Statuses.Add(new Status { Id = NextId(), Uid = order[i].Item1.Id, Text = order[i].Item2, Created = now.AddMinutes(-10 * (order.Count - i)) });
                Mention(order[i].Item2, order[i].Item1.Id, "mention_status");
            }
        }

        static byte[] ReadResource(string name)
        {
            using (var s = typeof(Store).Assembly.GetManifestResourceStream(name))
            using (var m = new MemoryStream()) { s.CopyTo(m); return m.ToArray(); }
        }

        public long NextId() { return _nextId++; }

        // ---- look-ups -------------------------------------------------------------------------

        public User ByName(string name) { return Users.FirstOrDefault(u => u.Name == name); }
        public User ById(long id) { return Users.FirstOrDefault(u => u.Id == id); }
        public User ByScreenName(string name) { return Users.FirstOrDefault(u => string.Equals(u.ScreenName, name, StringComparison.OrdinalIgnoreCase)); }
        public Status StatusById(long id) { return Statuses.FirstOrDefault(s => s.Id == id && !s.Deleted); }
        public bool IsFollowing(long a, long b) { return Follows.Contains((a, b)); }
        public IEnumerable<Status> Live { get { return Statuses.Where(s => !s.Deleted); } }

        /// <summary>The user's token; after expiry a grant issues a new one (the old one answers 21327).</summary>
        public Token Grant(User u)
        {
            var t = Tokens.LastOrDefault(x => x.Uid == u.Id);
            if (t == null || t.Expires <= DateTimeOffset.Now)
            {
                t = new Token { Value = "2.00" + Guid.NewGuid().ToString("N").Substring(0, 24), Uid = u.Id, Expires = DateTimeOffset.Now + TokenLifetime };
                Tokens.Add(t);
            }
            return t;
        }

        /// <summary>For tests: let every token of this user expire now.</summary>
        public void ExpireToken(string name)
        {
            foreach (var t in Tokens.Where(x => x.Uid == ByName(name).Id)) t.Expires = DateTimeOffset.Now.AddSeconds(-1);
        }

        public User Authenticate(string token)
        {
            if (string.IsNullOrEmpty(token)) throw new ApiError(21301, "auth faild!");
            var t = Tokens.FirstOrDefault(x => x.Value == token);
            if (t == null) throw new ApiError(21332, "invalid_access_token");
            if (t.Expires <= DateTimeOffset.Now) throw new ApiError(21327, "expired_token");
            return ById(t.Uid);
        }

        public void Bump(long uid, string type, int by = 1)
        {
            if (!Unread.TryGetValue(uid, out var d)) Unread[uid] = d = new Dictionary<string, int>();
            d[type] = Math.Max(0, (d.TryGetValue(type, out var v) ? v : 0) + by);
        }

        public int UnreadOf(long uid, string type)
        {
            if (type == "dm") return Messages.Count(m => m.Recipient == uid && !m.Read);
            return Unread.TryGetValue(uid, out var d) && d.TryGetValue(type, out var v) ? v : 0;
        }

        /// <summary>Raises the unread count of every user @-mentioned in the text.</summary>
        public void Mention(string text, long author, string type)
        {
            foreach (Match m in Regex.Matches(text ?? "", @"@([\w\u4e00-\u9fa5-]+)"))
            {
                var u = ByScreenName(m.Groups[1].Value);
                if (u != null && u.Id != author) Bump(u.Id, type);
            }
        }

        // ---- JSON shapes ----------------------------------------------------------------------

        public static string Date(DateTimeOffset d)
        {
            var o = d.Offset;
            return d.ToString("ddd MMM dd HH:mm:ss ", CultureInfo.InvariantCulture) + (o < TimeSpan.Zero ? "-" : "+")
                + o.Duration().ToString("hhmm", CultureInfo.InvariantCulture) + d.ToString(" yyyy", CultureInfo.InvariantCulture);
        }

        public string AvatarUrl(User u, int size) { return BaseUrl + "/avatar/" + size + "/" + u.Id + "_" + u.AvatarVersion + ".jpg"; }

        public JObject UserJson(User u, User viewer)
        {
            long v = viewer == null ? 0 : viewer.Id;
            return new JObject
            {
                ["id"] = u.Id, ["idstr"] = u.Id.ToString(), ["screen_name"] = u.ScreenName, ["name"] = u.ScreenName,
                ["province"] = u.Province, ["city"] = u.City, ["location"] = u.Location, ["description"] = u.Description,
                ["url"] = u.Url, ["profile_image_url"] = AvatarUrl(u, 50), ["domain"] = "", ["gender"] = u.Gender,
                ["followers_count"] = Follows.Count(f => f.To == u.Id), ["friends_count"] = Follows.Count(f => f.From == u.Id),
                ["statuses_count"] = Live.Count(s => s.Uid == u.Id), ["favourites_count"] = Favorites.Count(f => f.Uid == u.Id),
                ["created_at"] = Date(u.Created), ["following"] = IsFollowing(v, u.Id), ["allow_all_act_msg"] = true,
                ["remark"] = "", ["geo_enabled"] = true, ["verified"] = u.Verified, ["allow_all_comment"] = true,
                ["avatar_large"] = AvatarUrl(u, 180), ["verified_reason"] = u.VerifiedReason, ["follow_me"] = IsFollowing(u.Id, v),
                ["online_status"] = 0, ["bi_followers_count"] = Follows.Count(f => f.To == u.Id && IsFollowing(u.Id, f.From)),
                ["verified_type"] = u.Verified ? 0 : -1, ["lang"] = "zh-cn"
            };
        }

        public int RepostsCount(Status s) { return Live.Count(r => r.RepostOf == s.Id || r.Root == s.Id); }

        public JObject StatusJson(Status s, User viewer, bool withRoot = true)
        {
            if (s.Deleted)
                return new JObject { ["id"] = s.Id, ["idstr"] = s.Id.ToString(), ["mid"] = s.Id.ToString(), ["deleted"] = "1", ["text"] = "此微博已被作者删除。", ["created_at"] = Date(s.Created) };
            var j = new JObject
            {
                ["created_at"] = Date(s.Created), ["id"] = s.Id, ["idstr"] = s.Id.ToString(), ["mid"] = s.Id.ToString(),
                ["text"] = s.Text, ["source"] = s.Source,
                ["favorited"] = viewer != null && Favorites.Any(f => f.Uid == viewer.Id && f.StatusId == s.Id),
                ["truncated"] = false, ["in_reply_to_status_id"] = "", ["in_reply_to_user_id"] = "", ["in_reply_to_screen_name"] = "",
                ["geo"] = s.Geo == null ? null : new JObject { ["type"] = "Point", ["coordinates"] = new JArray(s.Geo[0], s.Geo[1]) },
                ["user"] = UserJson(ById(s.Uid), viewer), ["reposts_count"] = RepostsCount(s),
                ["comments_count"] = Comments.Count(c => c.StatusId == s.Id), ["attitudes_count"] = 0,
                ["visible"] = new JObject { ["type"] = 0, ["list_id"] = 0 }, ["pic_urls"] = new JArray()
            };
            if (s.Pic != null)
            {
                // a GIF keeps its extension, as on the service (the app tells GIFs by ".gif" in the URL)
                string ext = Pictures.TryGetValue(s.Pic, out var b) && b.Length > 3 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F' ? ".gif" : ".jpg";
                j["thumbnail_pic"] = BaseUrl + "/thumbnail/" + s.Pic + ext;
                j["bmiddle_pic"] = BaseUrl + "/bmiddle/" + s.Pic + ext;
                j["original_pic"] = BaseUrl + "/large/" + s.Pic + ext;
                j["pic_urls"] = new JArray(new JObject { ["thumbnail_pic"] = j["thumbnail_pic"] });
            }
            if (withRoot && s.Root != 0)
                j["retweeted_status"] = StatusJson(Statuses.First(r => r.Id == s.Root), viewer, false);
            return j;
        }

        public JObject CommentJson(Comment c, User viewer)
        {
            var j = new JObject
            {
                ["created_at"] = Date(c.Created), ["id"] = c.Id, ["idstr"] = c.Id.ToString(), ["mid"] = c.Id.ToString(),
                ["text"] = c.Text, ["source"] = SourceAnchor, ["user"] = UserJson(ById(c.Uid), viewer),
                ["status"] = StatusJson(Statuses.First(s => s.Id == c.StatusId), viewer)
            };
            var r = Comments.FirstOrDefault(x => x.Id == c.ReplyTo);
            if (r != null)
                j["reply_comment"] = new JObject { ["created_at"] = Date(r.Created), ["id"] = r.Id, ["idstr"] = r.Id.ToString(), ["mid"] = r.Id.ToString(), ["text"] = r.Text, ["user"] = UserJson(ById(r.Uid), viewer) };
            return j;
        }

        public JObject MessageJson(Message m, User viewer)
        {
            User s = ById(m.Sender), r = ById(m.Recipient);
            return new JObject
            {
                ["id"] = m.Id, ["idstr"] = m.Id.ToString(), ["created_at"] = Date(m.Created), ["text"] = m.Text,
                ["sender_id"] = s.Id, ["recipient_id"] = r.Id, ["sender_screen_name"] = s.ScreenName, ["recipient_screen_name"] = r.ScreenName,
                ["mid"] = m.Id.ToString(), ["status_id"] = 0, ["sender"] = UserJson(s, viewer), ["recipient"] = UserJson(r, viewer)
            };
        }

        public JObject FavoriteJson(Status s, DateTimeOffset time, User viewer)
        {
            return new JObject { ["status"] = StatusJson(s, viewer), ["tags"] = new JArray(), ["favorited_time"] = Date(time) };
        }

        public static JObject GroupJson(Group g)
        {
            return new JObject { ["id"] = g.Id, ["idstr"] = g.Id.ToString(), ["name"] = g.Name, ["mode"] = "private", ["visible"] = 0, ["member_count"] = g.Members.Count, ["description"] = "" };
        }
    }
}
