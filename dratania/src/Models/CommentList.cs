/*
 * Keeps the comments shown in a list and gives each one the list's cache path when it is created
 * from JSON or copied. Batch operations on JSON arrays, head inserts and clearing are queued onto
 * the UI dispatcher, so they take effect later, in the order they were queued. Count, and the
 * loops in Remove, ClosePic and OpenPic, see only what has already run. Single-item Add and Insert
 * change the collection at once on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using System.Windows;

namespace dratania.Models
{
    public class CommentList
    {
        public ObservableCollection<Comment> Comments { get; private set; }
        public string CachePath { get; private set; }
        public CommentList(string path) {
            Comments = new ObservableCollection<Comment>();
            CachePath = path;
        }
        public CommentList() 
            : this(String.Empty)
        {

        }
        public int Count {
            get {
                if (Comments != null) {
                    return Comments.Count;
                }
                return 0;
            }
        }
        public void Add(JToken item) {
            Comments.Add(new Comment(item, CachePath));
        }
        /// <summary>
        /// 插入后索引会自动增加
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(ref int index, JToken item) {
            Comments.Insert(index, new Comment(item, CachePath));
            index += 1;
        }
        /// <summary>
        /// 由于list插入索引时比较特殊，所以采用此方式插入
        /// </summary>
        /// <param name="array"></param>
        public void InsertToHead(JArray array) {
            // insertIndex is captured by every queued action and passed by ref, so each Insert
            // advances the shared counter. For a batch [a, b, c] the actions insert at 0, 1 and 2,
            // putting a, b, c on top in array order, ahead of the older comments.
            int insertIndex = 0;
            foreach (JToken item in array) {
                // Each iteration takes its own copy, so each queued action keeps its own item.
                var myItem = item;
                Deployment.Current.Dispatcher.BeginInvoke(() => {
                    Insert(ref insertIndex, myItem);
                });
            }
        }
        /// <summary>
        /// Inserts the given instance itself, unlike Add(Comment), which stores a copy carrying
        /// this list's cache path.
        /// </summary>
        public void InsertToHead(Comment item) {

            Deployment.Current.Dispatcher.BeginInvoke(() => {
                Comments.Insert(0, item);
            });
        }
        public void Add(Comment item) {
            Comments.Add(new Comment(item, CachePath));
        }
        public void Add(JArray array) {
            foreach (JToken item in array) {
                var myItem = item;
                Deployment.Current.Dispatcher.BeginInvoke(() => {
                    Comments.Add(new Comment(myItem, CachePath));
                });
            }
        }
        public void AddToTail(JArray array) {
            Add(array);
        }
        public void Remove(string id)
        {
            // The loop stops right after removing, because continuing to enumerate an
            // ObservableCollection after changing it throws. Only the first comment with the id is
            // removed.
            foreach (Comment item in Comments) {
                if (item.Id == id) {
                    Comments.Remove(item);
                    break;
                }
            }
        }


        public void Clear()
        {
            if (Comments != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    Comments.Clear();
                });


            }
        }

        public void ClosePic() {
            foreach (Comment item in Comments) {
                // Every stored comment must have a Status; this loop runs at once, not through the
                // dispatcher.
                item.Status.ClosePic();
            }
        }
        public void OpenPic() {
            foreach (Comment item in Comments) {
                item.Status.OpenPic();
            }
        }
    }
}
