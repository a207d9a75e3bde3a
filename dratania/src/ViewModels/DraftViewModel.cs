/*
 * Presents the current user's saved drafts to the UI. Draft.Load fetches a list keyed by
 * App.Accounts.CurrentUser.Uid, each Draft is wrapped in a DraftItem in the observable Drafts
 * collection, and Count holds the number of items as a string. Refresh repeats the load, while
 * Delete removes one entry by Id from both the backing list and Drafts and then persists the
 * result, so the two collections stay in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using dratania.Models;

namespace dratania.ViewModels
{
    public class DraftViewModel : INotifyPropertyChanged
    {
        private string _count;
        /// <summary>
        /// Backing list that Delete edits and saves; null when Draft.Load returned null.
        /// </summary>
        private List<Draft> _draftContentLst;

        public ObservableCollection<DraftItem> Drafts { get; private set; }
        public string Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
                NotifyPropertyChanged("Count");
            }
        }

        public DraftViewModel()
        {
            //加载所有draft数据
            Drafts = new ObservableCollection<DraftItem>();
            // A null result leaves Drafts empty and Count "0".
            _draftContentLst = Draft.Load(App.Accounts.CurrentUser.Uid);
            if (_draftContentLst != null)
            {
                foreach (Draft d in _draftContentLst)
                {
                    this.Drafts.Add(new DraftItem(d));
                }
                Count = this.Drafts.Count.ToString();
            }
            else
            {
                Count = "0";
            }
        }

        public void Refresh()
        {
            if (_draftContentLst != null)
            {
                _draftContentLst.Clear();
            }
            this.Drafts.Clear();

            //加载所有draft数据
            _draftContentLst = Draft.Load(App.Accounts.CurrentUser.Uid);
            if (_draftContentLst != null)
            {
                foreach (Draft d in _draftContentLst)
                {
                    this.Drafts.Add(new DraftItem(d));
                }
                Count = this.Drafts.Count.ToString();
            }
            else
            {
                Count = "0";
            }
        }

        /// <summary>
        /// Requires a non-null backing list, since the first loop enumerates it directly. Only the
        /// first entry with a matching Id is removed from each collection.
        /// </summary>
        public void Delete(Draft data)
        {
            foreach (Draft draft in _draftContentLst)
            {
                if (draft.Id == data.Id)
                {
                    _draftContentLst.Remove(draft);
                    // Leaving the loop right after Remove is required; continuing to enumerate a
                    // list changed during foreach throws InvalidOperationException.
                    break;
                }
            }
            foreach (DraftItem item in this.Drafts)
            {
                if (item.Id == data.Id)
                {
                    this.Drafts.Remove(item);
                    break;
                }
            }
            // An empty list is not saved; the stored setting "MyDraft" plus the user's Uid is
            // removed instead.
            if (_draftContentLst.Count > 0)
            {
                Draft.Save(_draftContentLst);
            }
            else
            {
                FileHelper.RemoveSetting("MyDraft" + App.Accounts.CurrentUser.Uid);
            }
            Count = this.Drafts.Count.ToString();
        }

        #region INotifyPropertyChanged成员
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
