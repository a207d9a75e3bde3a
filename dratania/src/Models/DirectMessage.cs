/*
 * Model objects for private messages built from JSON tokens. DirectMessageUser pairs a user read
 * from the "user" key with a DirectMessage read from "direct_message". DirectMessage copies a
 * message's fields and builds RawUser objects for its sender and recipient. Only Message,
 * created_at and text raise PropertyChanged, so a bound view refreshes when those change; the
 * other properties change silently.
 */
using System;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace dratania.Models
{
    public class DirectMessageUser : INotifyPropertyChanged, IGetUser, IGetSimpleUser
    {
        #region Properties
        public RawUser User { get; set; }
        private DirectMessage _message;
        /// <summary>
        /// Setting Message raises PropertyChanged so bindings pick up the replacement object.
        /// </summary>
        public DirectMessage Message { get { return _message; } set { _message = value; NotifyPropertyChanged("Message"); } }
        #endregion
        /// <summary>
        /// The token must contain both "user" and "direct_message"; each is handed to its own model
        /// constructor for further parsing.
        /// </summary>
        public DirectMessageUser(JToken item)
        {            
            User = new RawUser(item["user"]);
            Message = new DirectMessage(item["direct_message"]);
        }

        public RawUser GetUser()
        {
            return User;
        }
        /// <summary>
        /// Builds a new SimpleUser on every call from four fields of User: display name, id, avatar
        /// URL and verified flag.
        /// </summary>
        public SimpleUser GetSimpleUser()
        {
            return new SimpleUser(User.NameUI,User.id,User.profile_image_url,User.verified);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the event to a local first means a subscriber removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    /// <summary>
    /// 私信类
    /// </summary>
    public class DirectMessage : INotifyPropertyChanged
    {
        #region Properties
        public string id { get; set; }
        private string _created_at;
        /// <summary>
        /// 私信创建时间
        /// </summary>
        public string created_at { get { return _created_at; } set { _created_at = value;NotifyPropertyChanged("created_at"); } }

        private string _text;
        /// <summary>
        /// 私信内容
        /// </summary>
        public string text { get { return _text; } set { _text = value;NotifyPropertyChanged("text"); } }

        public string send_type { get; set; }
        public string sender_id { get; set; }
        public string recipient_id { get; set; }
        public string sender_screen_name { get; set; }
        public string recipient_screen_name { get; set; }
        public string mid { get; set; }
        public string status_id { get; set; }
        /// <summary>
        /// 发送方
        /// </summary>
        public RawUser sender { get; set; }
        /// <summary>
        /// 接收方
        /// </summary>
        public RawUser recipient { get; set; }
        #endregion

        /// <summary>
        /// send_type is the one optional key and falls back to an empty string; every other key
        /// must exist or its ToString call throws. Setting created_at and text here raises
        /// PropertyChanged, but no handler is attached yet during construction.
        /// </summary>
        public DirectMessage(JToken direct_message)
        {
            id =  direct_message["id"].ToString();
            created_at = direct_message["created_at"].ToString();
            text = direct_message["text"].ToString();
            send_type = direct_message["send_type"] == null ? string.Empty : direct_message["send_type"].ToString();
            sender_id = direct_message["sender_id"].ToString();
            recipient_id = direct_message["recipient_id"].ToString();
            sender_screen_name = direct_message["sender_screen_name"].ToString();
            recipient_screen_name = direct_message["recipient_screen_name"].ToString();
            mid = direct_message["mid"].ToString();
            status_id = direct_message["status_id"].ToString();
            sender = new RawUser(direct_message["sender"]);
            recipient = new RawUser(direct_message["recipient"]);
        }     

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Same pattern as in DirectMessageUser: the handler is read once into a local before being
        /// invoked.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
