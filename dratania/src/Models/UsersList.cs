/*
 * Keeps users for a bindable list and fetches their profile images through one queue. For each
 * element, Add(JArray) queues a UI-dispatcher action that builds a RawUser without downloading its
 * image, appends it, and then hands its download API to the shared APITaskQueue; this happens for
 * every user. Clear runs at once and detaches each profile image before emptying the list.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Newtonsoft.Json.Linq;
using dratania.APIs;

namespace dratania.Models {
    public class UsersList {
        #region 属性

        private APITaskQueue _downloadImageQueue;
        public ObservableCollection<RawUser> Users { get; private set; }

        /// <summary>
        /// Counts only the users already added by the dispatcher, not those still queued.
        /// </summary>
        public int Count {
            get { return Users.Count; }
        }

        #endregion
        #region 构造函数
        public UsersList() {
            Users = new ObservableCollection<RawUser>();
            _downloadImageQueue = new APITaskQueue();
        }
        #endregion
        public void Add(JArray array) {            
            foreach (JToken item in array) {
                var tmp = item; //dispatcher内使用
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        RawUser user = RawUser.CreateUserWithManualDownloadImage(tmp);                      
                        Users.Add(user);
                        _downloadImageQueue.Add(user.DownloadImageAPI, user.DownloadImageAPI.Working_default);
                    });

            }

        }


        public void Clear()
        {
            if (Users != null)
            {
                foreach(RawUser  item in Users)
                {
                   if(item.ProfileImageUI!=null)
                   {
         
                       //为了防止对象被引用，所以设置为null
                     item.ProfileImageUI.UriSource = null;
                     item.ProfileImageUI = null;
                   }
                }
                Users.Clear();
            }
        }
    }
}
