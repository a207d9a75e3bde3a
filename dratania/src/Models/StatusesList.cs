/*
 * Provides two status collections for timeline views. StatusesList wraps each status from JSON, or
 * the status nested in a favourite, in a RawStatus tied to its cache path. Its batch adds, head
 * inserts, removals by id or JSON and clearing are queued onto the UI dispatcher and run later in
 * queue order, while single-item adds and Remove(RawStatus) act at once. Its IList implementation
 * supports only Count and reading by index. StatusesListManualDownloadImage builds statuses whose
 * images are fetched later, and feeds each picture's download API into one shared APITaskQueue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Windows.Resources;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using dratania.APIs;
using Microsoft.Phone.Shell;
using ImageTools;


namespace dratania.Models
{
    public class StatusesList : IList
    {
        #region 属性
        public ObservableCollection<RawStatus> Statuses { get; private set; }
        
        /// <summary>
        /// Handed to every RawStatus this list creates; it is empty when the list is built with the
        /// parameterless constructor.
        /// </summary>
        public string CachePath { get; private set; }

        #endregion
        #region 构造函数

        public StatusesList(string path) {
            Statuses = new ObservableCollection<RawStatus>();
            this.CachePath = path;
        }
        public StatusesList() 
            : this(String.Empty)
        {
                       
        }
        #endregion

        public void Add(JToken item)
        {            
            Statuses.Add(new RawStatus(item, CachePath));      
        }
        /// <summary>
        /// 插入后索引会自动增加
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(ref int index, JToken item)
        {
            Statuses.Insert(index,new RawStatus(item, CachePath));
            index += 1;
        }
        /// <summary>
        /// 由于list插入索引时比较特殊，所以采用此方式插入
        /// </summary>
        /// <param name="array"></param>
        public void InsertToHead(JArray array) {
            // A shared counter captured by all the queued inserts. Each Insert advances it, so a
            // batch [a, b] lands at positions 0 and 1 above the existing statuses, keeping the
            // array order.
            int insertIndex = 0;
            foreach (JToken item in array)
            {
                var myItem = item;
                Deployment.Current.Dispatcher.BeginInvoke(() => {
                    Insert(ref insertIndex, myItem);
                });  
            }
        }

        public void Add(RawStatus item) {
            // Stores a new RawStatus copied from the argument with this list's cache path, not the
            // argument itself. InsertToHead(RawStatus) below inserts the instance unchanged.
            Statuses.Add(new RawStatus(item, CachePath));
        }
        public void InsertToHead(RawStatus item) {

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                Statuses.Insert(0,item);
            });
        }
        public void Add(JArray array)
        {
            foreach (JToken item in array)
            {
                var myItem = item;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    Statuses.Add(new RawStatus(myItem, CachePath));
                });
            }
        }
        public void AddFromFavorites(JArray array) {
            foreach (JToken item in array)
            {
                var myItem = item;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Each favourites element carries its status under the "status" key, and only
                    // that part is stored.
                    Statuses.Add(new RawStatus(myItem["status"], CachePath));
                });
            }
        }

        public void AddToTailFromFavorites(JArray array) {
            AddFromFavorites(array);
        }
        public void AddToTail(JArray array)
        {
            Add(array);
        }
        public void ClosePic()
        {
            foreach (RawStatus item in Statuses)
            {
                item.ClosePic();
            }
        }
        public void OpenPic()
        {
            foreach (RawStatus item in Statuses) {
                item.OpenPic();
            }
        }


        /// <summary>
        /// Clearing is queued, so Count still reports the old number until the dispatcher runs it.
        /// Adds queued after this call run after the clear.
        /// </summary>
        public void Clear()
        {
            if (Statuses != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    Statuses.Clear();
                });

               
            }
        }
        public void Remove(RawStatus data)
        {
            // Removes at once on the calling thread, unlike the overloads that take an id or a
            // JObject. A null argument or an empty list does nothing.
            if (data != null && Statuses != null && Statuses.Count > 0)
            {
              
                Statuses.Remove(data);
            }
        }
       public void Remove(JObject data)
        {
            if (data != null && Statuses != null && Statuses.Count > 0)
            {
                // Statuses are matched by comparing their id with the text form of the JSON "id"
                // value.
                string dstr = data["id"].ToString();
                foreach (RawStatus status in Statuses)
                {
                    if (status.id == dstr)
                    {
                        var removeData = status;
                        // The removal is queued and the method returns at once, so the collection
                        // is not changed while it is being enumerated. Only the first match is
                        // removed.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            Statuses.Remove(removeData);
                        });
                        return;
                    }
                }
               
            }
        }
        public void Remove(string id)
        {
            if (Statuses != null && Statuses.Count > 0) {
                foreach (RawStatus data in Statuses)
                {
                    // As in the JObject overload, only the first status with this id is queued for
                    // removal.
                    if (data.id == id)
                    {
                        var removeData = data;
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            Statuses.Remove(removeData);
                        });
                        return;
                    }
                }

            }
        }

        #region 实现于IList中
        /// <summary>
        /// Only Count and the indexer getter are supported. Every other IList member, GetEnumerator
        /// included, throws NotSupportedException, so enumerating this object fails and Statuses
        /// must be enumerated directly.
        /// </summary>
        public int Count   
        {
            get { return Statuses.Count; }
        }

        public object this[int index]  
        {
            // Returns the RawStatus as an object; an index outside 0..Count-1 throws from the
            // collection.
            get { return Statuses[index]; }
            set{
                throw new NotSupportedException();
            }
        }

        public int Add(object value)  
        {
            throw new NotSupportedException();
        }

        public int IndexOf(object item)  
        {
            throw new NotSupportedException();
        }

        public bool Contains(object value)  
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object value)  
        {
          throw new NotSupportedException();
        }

        public bool IsFixedSize  
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsReadOnly  
        {
            get{throw new NotSupportedException();}
        }

        public void Remove(object value)  
        {
          throw new NotSupportedException();
        }

        public void RemoveAt(int index)  
        {
          throw new NotSupportedException();
        }

        public void CopyTo(Array array, int index)  
        {
          throw new NotSupportedException();
        }

        public bool IsSynchronized  
        {
            get { throw new NotSupportedException(); }
        }

        public object SyncRoot  
        {
            get { throw new NotSupportedException(); }
        }

        public IEnumerator GetEnumerator()  
        {
            throw new NotSupportedException();
        }




        #endregion
    }


    public class StatusesListManualDownloadImage {
        #region 属性
        public ObservableCollection<RawStatus> Statuses { get; private set; }

        public string CachePath { get; private set; }



        /// <summary>
        /// 后来增加的字段，在手动获取图片的时候要使用这个字段
        /// </summary>
        public StatusPicSize PicSize { get; set; }


        #endregion
        #region 构造函数

        /// <summary>
        /// The queue is created once per list and lives as long as the list. PicSize applies to
        /// each status built afterwards; changing it later affects only new adds.
        /// </summary>
        public StatusesListManualDownloadImage(string path, StatusPicSize size)
        {
            Statuses = new ObservableCollection<RawStatus>();
            _downloadImageQueue = new APITaskQueue();
            this.CachePath = path;
            this.PicSize = size;            
        }
        /// <summary>
        /// Defaults to an empty cache path and thumbnail-size pictures.
        /// </summary>
        public StatusesListManualDownloadImage()
            :this(String.Empty,StatusPicSize.thumbnail)
        {

        }
        #endregion

        public void Add(JToken item)
        {
            // Adds synchronously and queues no image download, so a status added this way gets no
            // picture through this list's queue.
            Statuses.Add(RawStatus.CreateRawStatusWithManualDownloadImage(item, PicSize, CachePath));                        
        }

        private APITaskQueue _downloadImageQueue;      
        public void Add(JArray array) {         
            foreach (JToken item in array)
            {
                var myItem = item;
                    Deployment.Current.Dispatcher.BeginInvoke(()=>{

                        RawStatus temp = RawStatus.CreateRawStatusWithManualDownloadImage(myItem, PicSize, CachePath);
                        Statuses.Add(temp);
                        // A status's own picture takes precedence. Only when it has none, and its
                        // retweet is shown with a download API, is the retweet's picture queued; a
                        // status with neither queues nothing.
                        if (temp.HasPicUI == Visibility.Visible)
                        {
                            _downloadImageQueue.Add(temp.DownloadImageAPI, temp.DownloadImageAPI.Working_default);
                        }
                        else
                            if (temp.HasRetweetStatusUI == Visibility.Visible && temp.retweeted_status.DownloadImageAPI!=null)
                            {
                                _downloadImageQueue.Add(temp.retweeted_status.DownloadImageAPI, temp.retweeted_status.DownloadImageAPI.Working_default);
                            }
                    });
            }            
        }

        public void Clear()
        {
            if (Statuses != null)
            {
               // Runs synchronously, unlike StatusesList.Clear, and detaches each thumbnail's
               // source before the list is emptied.
               foreach(RawStatus  item in Statuses)
               {
                  if(item.ThumbnailPicUI!=null)
                  {               
                       //为了防止对象被引用，所以设置为null
                     item.ThumbnailPicUI.UriSource = null;
                     item.ThumbnailPicUI = null;
                  }
               }
               Statuses.Clear();
            }
        }
    }

}
