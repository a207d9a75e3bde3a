/*
 * Wraps one comment from the JSON feed as a bindable model. Each constructor fills the properties
 * through their setters, which raise PropertyChanged with the property's name, and builds its own
 * RawUser and RawStatus. The cache path given at construction is passed only to the RawStatus.
 * GetUser and GetStatus expose the nested user and status, so callers working through IGetUser or
 * IGetStatus can reach them without knowing the concrete type.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace dratania.Models {
    public class Comment : INotifyPropertyChanged,IGetUser,IGetStatus
    {
        private string _created_at;
        private string _id;
        private string _text;
        private string _source;
        private string _mid;
        private RawUser _user;
        private RawStatus _status;
        private string _cachePath;
        #region 构造函数
        /// <summary>
        /// The keys id, created_at, text, source and mid are each read. If one of them is missing,
        /// the indexer yields null and ToString throws.
        /// </summary>
        public Comment(JToken data, string cachePath) {      
            _cachePath = cachePath;      
            Id = data["id"].ToString();
            Created_at = data["created_at"].ToString();
            Text = data["text"].ToString();
            Source = data["source"].ToString();
            Mid = data["mid"].ToString();
            User = new RawUser(data["user"]);
            Status = new RawStatus(data["status"], _cachePath);
        }
        /// <summary>
        /// 由于是引用类型，直接拷贝无作用，因此添加此构造函数
        /// </summary>
        /// <param name="data"></param>
        /// <param name="cachepath"></param>
        public Comment(Comment data, string cachepath) {
            _cachePath = cachepath;
            Id = data.Id;
            Created_at = data.Created_at;
            Text = data.Text;
            Source = data.Source;
            Mid = data.Mid;
            // User and Status are rebuilt through their own copy constructors rather than shared,
            // so the copy gets its own RawStatus tied to the new cache path.
            User = new RawUser(data.User);
            Status = new RawStatus(data.Status, _cachePath);
        }
        /// <summary>
        /// Builds a comment whose status gets an empty cache path.
        /// </summary>
        public Comment(JToken data) : this(data, String.Empty) { }
        #endregion
        #region 属性
        /// <summary>
        /// Every setter stores the value and raises PropertyChanged even when the value is
        /// unchanged. The raises made during construction reach no handler, since none can be
        /// attached yet.
        /// </summary>
        public string Created_at {
            get {
                return _created_at;
            }
            set {
                _created_at = value;
                NotifyPropertyChanged("Created_at");
            }
        }
        public string Id {
            get {
                return _id;
            }
            set {
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }
        public string Text {
            get {
                return _text;
            }
            set {
                _text = value;
                NotifyPropertyChanged("Text");
            }
        }
        public string Source {
            get {
                return _source;
            }
            set {
                _source = value;
                NotifyPropertyChanged("Source");
            }
        }
        public string Mid {
            get {
                return _mid;
            }
            set {
                _mid = value;
                NotifyPropertyChanged("Mid");
            }
        }
        public RawUser User {
            get {
                return _user;
            }
            set {
                _user = value;
                NotifyPropertyChanged("User");
            }
        }
        public RawStatus Status {
            get {
                return _status;
            }
            set {
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }
        #endregion
        #region 实现属性改变事件
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached. The name passed must match the
        /// property's name for bindings to refresh.
        /// </summary>
        private void NotifyPropertyChanged(String info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
        #region IGetUser

        public RawUser GetUser() {
            return User;
        }

        #endregion

        #region IGetStatus

        public RawStatus GetStatus() {
            return Status;
        }

        /// <summary>
        /// Returns the declared type Comment, whatever the runtime type of the instance is.
        /// </summary>
        public Type GetTyep() {
            return typeof(Comment);
        }

        /// <summary>
        /// This is an explicit implementation: through IGetStatus, GetType yields the runtime type
        /// via object.GetType. A call on a Comment variable still reaches object.GetType directly.
        /// </summary>
        Type IGetStatus.GetType() {
            return base.GetType();
        }



        #endregion
    }


}
