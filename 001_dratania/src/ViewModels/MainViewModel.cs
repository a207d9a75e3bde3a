using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Microsoft.Phone.Controls;
using CaldeVia;
using dratania.APIs;
using dratania.Models;
using dratania.Models.ElnonixData;
using dratania.Models.NetWorker;
using dratania.ViewModels;

namespace dratania
{
    /// <summary>
    /// The home screen's view model (App.ViewModel): the members its callers use. The work behind
    /// the data calls comes later; until then they leave the state as it is.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        public MainViewModel()
        {
            StackRawStatus = new Stack<RawStatus>();
            StackRawUser = new Stack<RawUser>();
            FriendsTimeline = new StatusesList();
            GroupList = new ObservableCollection<GroupItem>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public bool IsDataLoaded { get; private set; }
        public string Titel01 { get; set; }
        public string CurrentThemePic { get; set; }

        public Stack<RawStatus> StackRawStatus { get; private set; }
        public Stack<RawUser> StackRawUser { get; private set; }
        public CommentNRepostTranslate CommentNRepostTran { get; set; }

        public StatusesList FriendsTimeline { get; private set; }
        public ObservableCollection<GroupItem> GroupList { get; private set; }
        public NotifyCount NotifyCount { get; set; }

        public PerformanceProgressBar ProgressBar { get; set; }
        public SensoryListBox LB_FriendTimeLine { get; set; }
        public SensoryListBox LB_CommentList { get; set; }
        public SensoryListBox LB_MentionMeList { get; set; }
        public SensoryListBox LB_DirectList { get; set; }
        public ToastPrompt TimeLineMSG { get; set; }
        public InfoBoard MentionUnreadCount { get; set; }
        public InfoBoard CmtUnreadCount { get; set; }
        public InfoBoard DmUnreadCount { get; set; }

        public API SendStatus { get; set; }
        public API Feedback { get; set; }

        // All three start collapsed, so the first visit to the messages tab shows the mentions.
        private Visibility _showMentions = Visibility.Collapsed;
        private Visibility _showComments = Visibility.Collapsed;
        private Visibility _showDirctMSG = Visibility.Collapsed;
        public Visibility ShowMentions
        {
            get { return _showMentions; }
            set { _showMentions = value; NotifyPropertyChanged("ShowMentions"); }
        }
        public Visibility ShowComments
        {
            get { return _showComments; }
            set { _showComments = value; NotifyPropertyChanged("ShowComments"); }
        }
        public Visibility ShowDirctMSG
        {
            get { return _showDirctMSG; }
            set { _showDirctMSG = value; NotifyPropertyChanged("ShowDirctMSG"); }
        }

        public void SetProgressBar(PerformanceProgressBar progressBar)
        {
            ProgressBar = progressBar;
        }

        public void LoadData() { }
        public void ReSet() { }
        public void InvokeAPI(string key) { }
        public void InvokeMessageUnitAPI(string kind, bool refresh) { }
        public void RefreshTimeLine(bool refresh) { }
        public void ChangeTimeline_Feature(string tag) { }
        public void GetGroupList() { }
        public void GetGroupStatus(string idstr, string name) { }
        public void ContextMenu(string tag, RawStatus status) { }
        public void OpenListItemPic() { }
        public void CloseListItemPic() { }
        public void OnSendStatus(HttpWorkerResponse response) { }
        public void OnFeedbackCompleted(HttpWorkerResponse response) { }
    }
}
