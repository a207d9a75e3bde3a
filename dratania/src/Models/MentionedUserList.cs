/*
 * Keeps a plain, non-observable list of SimpleUser entries, which can be filled from a JSON array
 * in array order. Add appends a user and InsertHeard puts one at the front, but bound views are
 * not told of these changes.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace dratania.Models
{
    public class MentionedUserList
    {
        public List<SimpleUser> Users { get; private set; }

        public MentionedUserList() {
            Users = new List<SimpleUser>();
        }
        public MentionedUserList(JArray users) {
            Users = new List<SimpleUser>();
            foreach (JToken item in users) {
                Users.Add(new SimpleUser(item));
            }
        }

        public void Add(SimpleUser user)
        {
            Users.Add(user);
        }
        public void InsertHeard(SimpleUser user) {
            Users.Insert(0, user);
        }
        public int Count
        {
            get { return Users.Count; }
        }
    }
}
