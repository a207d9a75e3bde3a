/*
 * View model for the page that comments on, reposts or replies to a status. The constructor loads
 * two emotion lists from resource files. Init must run next: it pops the target status from the
 * shared stack and fills the title, prompt text and checkbox label according to what is being
 * answered and the action. SendMSG then URL-encodes the user's text, builds a form body with the
 * decoded access token, and starts the Repost, Comment or Reply worker of the
 * CommentNRepostTranslate object given to Init.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using dratania.Models;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using CaldeVia;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using System.IO;
using System.Windows.Media;

namespace dratania.ViewModels
{
    public class CommentsNRepostViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the Repost, Comment and Reply workers and, when replying, CommentOB, the
        /// comment being answered.
        /// </summary>
        private CommentNRepostTranslate _commentNrepostTran;
        private RawStatus _status;

        private ImageSource _titlePic;
        private string _titleText;
        private string _contentText;
        private string _originalText;
        private string _statusText;
        private Visibility _allowCommentOriginalStatus;
        private string _firstCheckBoxContent;
        private string _todo;
        /// <summary>
        /// Both lists come from InitEmotion and are kept sorted by Postion in ascending order.
        /// </summary>
        public List<Emotion> ImgEmotions { get; private set; }
        public List<Emotion> StrEmotions { get; private set; }
        #region 初始化
        /// <summary>
        /// Reads both emotion resources synchronously; the status-dependent fields stay empty until
        /// Init is called.
        /// </summary>
        public CommentsNRepostViewModel()
        {
            InitEmotion();
        }
        #endregion
        #region ui
        public ImageSource TitlePic { get { return _titlePic; } set { _titlePic = value; NotifyPropertyChanged("TitlePic"); } }
        public string TitleText { get { return _titleText; } set { _titleText = value; NotifyPropertyChanged("TitleText"); } }
        public string ContentText { get { return _contentText; } set { _contentText = value; NotifyPropertyChanged("ContentText"); } }
        public string StatusText { get { return _statusText; } set { _statusText = value; NotifyPropertyChanged("StatusText"); } }
        public string OriginalText { get { return _originalText; } set { _originalText = value; NotifyPropertyChanged("OriginalText"); } }
        public string FirstCheckBoxContent { get { return _firstCheckBoxContent; } set { _firstCheckBoxContent = value; NotifyPropertyChanged("FirstCheckBoxContent"); } }
        /// <summary>
        /// Read-only from outside; only Init sets the backing field, and SendMSG branches on it.
        /// </summary>
        public string Todo { get { return _todo; } }
        public Visibility AllowCommentOriginalStatus
        {
            get { return _allowCommentOriginalStatus; }
            set
            {
                _allowCommentOriginalStatus = value;
                NotifyPropertyChanged("AllowCommentOriginalStatus");
            }
        }

        public void Init(string original, string todo, CommentNRepostTranslate tran)
        {
            _todo = todo;
            _commentNrepostTran = tran;
            _status = App.ViewModel.StackRawStatus.Pop();

            switch (original)
            {
                case "status":
                    {
                        StatusText = _status.text;
                        if (_status.retweeted_status != null)
                        {
                            // For a comment this value is replaced below by the "@name:text" form;
                            // it stays only when reposting.
                            OriginalText = _status.retweeted_status.text;
                        }
                        else
                        {
                            AllowCommentOriginalStatus = Visibility.Collapsed;
                        }
                        if (todo == "comment")
                        {
                            TitlePic = new BitmapImage(new Uri("/Images/compose_icon_comment.png", UriKind.Relative));
                            TitleText = "评论@" + _status.user.name;
                            ContentText = "";
                            // Example: a status by "Ann" with text "hi" gives the title "评论@Ann"
                            // and the quoted text "@Ann:hi".
                            OriginalText = "@" + _status.user.name + ":" + _status.text;
                            FirstCheckBoxContent = "同时转发到我的微博";
                        }
                        if (todo == "repost")
                        {
                            TitlePic = new BitmapImage(new Uri("/Images/compose_icon_repost.png", UriKind.Relative));
                            TitleText = "转发@" + _status.user.name;
                            FirstCheckBoxContent = "同时评论";
                            // Reposting a repost prefills "//@name:text" so the current post stays
                            // in the chain, e.g. "//@Ann:hi"; reposting an original status leaves
                            // ContentText as it was.
                            if (_status.retweeted_status != null)
                            {
                                ContentText = "//@" + _status.user.name + ":" + _status.text;
                            }

                        }
                        break;
                    }
                // Here _status is the status the comment belongs to, and tran.CommentOB must be
                // set because its user's display name starts the reply text.
                case "comment":
                    {
                        AllowCommentOriginalStatus = Visibility.Collapsed;
                        if (todo == "reply")
                        {
                            TitlePic = new BitmapImage(new Uri("/Images/compose_icon_comment.png", UriKind.Relative));
                            TitleText = "回复@" + _status.user.name;
                            ContentText = "回复@" + _commentNrepostTran.CommentOB.User.NameUI + ":";
                            OriginalText = "回复:" + _status.text;
                            FirstCheckBoxContent = "同时转发到我的微博";
                        }
                        break;
                    }
            }

        }
        #endregion

        #region emotion

        /// <summary>
        /// Each resource file holds a JSON array of Emotion objects, which is deserialized and then
        /// sorted with sortfun.
        /// </summary>
        private void InitEmotion()
        {
            using (StreamReader sr = new StreamReader(Application.GetResourceStream(new Uri("emotion.txt", UriKind.Relative)).Stream))
            {
                var emos = sr.ReadToEnd();
                ImgEmotions = JsonConvert.DeserializeObject<List<Emotion>>(emos);
                ImgEmotions.Sort(sortfun);
                sr.Close();
            }
            using (StreamReader sr = new StreamReader(Application.GetResourceStream(new Uri("stremotion.txt", UriKind.Relative)).Stream))
            {
                var emos = sr.ReadToEnd();
                StrEmotions = JsonConvert.DeserializeObject<List<Emotion>>(emos);
                StrEmotions.Sort(sortfun);
                sr.Close();
            }
        }


        /// <summary>
        /// 发送评论/回复/转发
        /// </summary>
        /// <param name="text">Content</param>
        /// <param name="firstCheckBox">firstCheckbox</param>
        /// <param name="commentOriginal">CommentOriginalStatus</param>
        public void SendMSG(string text, bool firstCheckBox, bool commentOriginal)
        {
            // Null or empty text becomes "", anything else is URL-encoded so characters such as &
            // or = cannot break the form body.
            if (text != null && text != string.Empty)
            {
                text = Extension.UrlEncode(text);
            }
            else
            {
                text = "";
            }
            // Reposting sends even with empty text, unlike the comment and reply branches below.
            if (_todo == "repost")
            {

                string COIString = string.Empty;
                // The two checkboxes map to comment_ori as follows: both checked gives "3",
                // neither gives "0", only firstCheckBox gives "1", only commentOriginal gives "2".
                // For example, firstCheckBox true and commentOriginal false fail the first two
                // tests and reach the else, where only the "1" assignment runs.
                if (firstCheckBox == true && commentOriginal != false)
                {
                    COIString = "3";
                }
                else if (firstCheckBox != true && commentOriginal == false)
                {
                    COIString = "0";
                }
                else
                {
                    if (firstCheckBox == true)
                    {
                        COIString = "1";
                    }
                    if (commentOriginal == true)
                    {
                        COIString = "2";
                    }
                }

                _commentNrepostTran.Repost.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + _status.id + "&comment_ori=" + COIString + "&status=" + text;
                _commentNrepostTran.Repost.Working_default();
            }
            // Empty text shows a prompt on the UI thread and returns before any request is made.
            if (_todo == "comment")
            {
                if (text == null || text == string.Empty || text == "")
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show("请输入评论");
                    });
                    return;
                }
                // When the checkbox is set, a repost with the same text is started first, followed
                // by the comment.
                if (firstCheckBox == true)
                {//转发微博
                    var encodeoriText = Extension.UrlEncode(OriginalText);
                    _commentNrepostTran.Repost.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + _status.id + "&status=" + text;
                    _commentNrepostTran.Repost.Working_default();
                }
                //评论
                _commentNrepostTran.Comment.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + _status.id + "&comment=" + text;
                _commentNrepostTran.Comment.Working_default();
            }
            // Same checks and optional repost as the comment branch; the reply also carries cid,
            // the id of CommentOB, so the server knows which comment is answered.
            if (_todo == "reply")
            {
                if (text == null || text == string.Empty || text == "")
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show("请输入回复");
                    });
                    return;
                }
                if (firstCheckBox == true)
                {//转发微博
                    var encodeoriText = Extension.UrlEncode(OriginalText);
                    _commentNrepostTran.Repost.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + _status.id + "&status=" + text;
                    _commentNrepostTran.Repost.Working_default();
                }
                //回复
                _commentNrepostTran.Reply.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + _status.id + "&cid=" + _commentNrepostTran.CommentOB.Id + "&comment=" + text;
                _commentNrepostTran.Reply.Working_default();
            }
        }

        /// <summary>
        /// Comparer for List.Sort that orders emotions by ascending Postion.
        /// </summary>
        private int sortfun(Emotion x, Emotion y)
        {
            return x.Postion.CompareTo(y.Postion);
        }


        #endregion


        public event PropertyChangedEventHandler PropertyChanged;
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
