/*
 * View model for a private-message conversation with one contact. InitUserInfo must run first: it
 * clears old messages, keeps the page's list, text box, prompt and progress bar, creates the send
 * worker and starts loading the conversation for User.Id. Sending and deleting build URL-encoded
 * form bodies with the decoded access token. Each completion callback checks both the HTTP status
 * and the worker's API error state, makes its UI changes on the dispatcher thread, and then calls
 * RestState on its worker whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using dratania.Models;
using dratania.Models.NetWorker;
using dratania.APIs;
using Newtonsoft.Json.Linq;
using System.Windows;
using CaldeVia;
using Microsoft.Phone.Controls;
using System.Windows.Controls;

namespace dratania.ViewModels
{
    public class DirectMessageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Worker that loads the conversation with User; its callback fills Messages.
        /// </summary>
        private DirectMssageList _getDirectMSG;
        private SensoryListBox _listbox;
        private PostStringAPI _sendDM;
        private PostStringAPI _delDM;
        private PostStringAPI _delAll;
        private ToastPrompt _prompt;
        private PerformanceProgressBar _progressBar;

        private TextBox _textbox;

        private SimpleUser _user;
        public System.Collections.ObjectModel.ObservableCollection<DirectMessage> Messages { get; private set; }

        public SimpleUser User { get { return _user; } set { _user = value; NotifyPropertyChanged("User"); } }
        /// <summary>
        /// Backing field for TB_Height, which the constructor sets to the starting box height of
        /// 42.
        /// </summary>
        private double _tB_Height;

        public double TB_Height
        {
            get { return _tB_Height; }
            set { _tB_Height = value; NotifyPropertyChanged("TB_Height"); }
        }

        /// <summary>
        /// 记录上次Textbox的高度
        /// </summary>
        private double _oldH = 42;

        public DirectMessageViewModel()
        {
            Messages = new System.Collections.ObjectModel.ObservableCollection<DirectMessage>();
            TB_Height = _oldH;
        }

        /// <summary>
        /// Must be called before SendDM or DelDM, which rely on User, _progressBar and _sendDM set
        /// here. Calling it again for another contact clears the previous messages first.
        /// </summary>
        public void InitUserInfo(SimpleUser user, SensoryListBox listbox, TextBox tb, ToastPrompt prompt, PerformanceProgressBar progressbar)
        {
            if (Messages.Count > 0)
            {
                Messages.Clear();
            }
            User = user;
            _listbox = listbox;
            _textbox = tb;
            _prompt = prompt;
            _progressBar = progressbar;

            _sendDM = new PostStringAPI(_progressBar, OnSendDMCompleted, "https://api.weibo.com/2/direct_messages/new.json");

            _getDirectMSG = new DirectMssageList(_progressBar, OnGetDirectMSGCompleted, "https://api.weibo.com/2/direct_messages/conversation.json", User.Id);
            _getDirectMSG.Working_default();
        }

        /// <summary>
        /// The text is URL-encoded and the contact's id goes in uid; the result arrives in
        /// OnSendDMCompleted.
        /// </summary>
        public void SendDM(string content)
        {
            var encodedContent = Extension.UrlEncode(content);

            _sendDM.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&text=" + encodedContent + "&uid=" + User.Id;
            _sendDM.Working_default();
        }

        /// <summary>
        /// A tag of "del" deletes the single message whose id is passed; "delAll" deletes the
        /// whole conversation, and id then carries the contact's uid.
        /// </summary>
        public void DelDM(string tag, string id)
        {
            if (tag == "del")
            {
                // Each call creates a new worker and overwrites the field, and the callback reads
                // the error state from whatever the field holds when it runs.
                _delDM = new PostStringAPI(_progressBar, OnDelDMCompleted, "https://api.weibo.com/2/direct_messages/destroy.json");
                string encode_id = Extension.UrlEncode(id);
                _delDM.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&id=" + encode_id;
                _delDM.Working_default();
            }
            if (tag == "delAll")
            {
                // The delete-all path likewise gets a new worker on each call.
                _delAll = new PostStringAPI(_progressBar, OnDelALLDMCompleted, "https://api.weibo.com/2/direct_messages/destroy_batch.json");
                string encode_uid = Extension.UrlEncode(id);
                _delAll.PostData = "access_token=" + Account.Decode(App.Accounts.CurrentUser.Token) + "&uid=" + encode_uid;
                _delAll.Working_default();
            }
        }

        #region private
        /// <summary>
        /// Inserting each array element at index 0 reverses the order: an array [c, b, a] becomes
        /// the list [a, b, c]. Because InitUserInfo cleared the list, it then holds exactly
        /// countOfMsg items, and the scroll on the last iteration targets index countOfMsg - 1, the
        /// bottom of the list. An empty array skips the loop and does not scroll.
        /// </summary>
        private void OnGetDirectMSGCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && _getDirectMSG.Error.StateCode == APIError.StateAPI.Completed)
            {
                var countOfMsg = response.RawAsJarray.Count;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    for (int i = 0; i < countOfMsg; i++)
                    {
                        Messages.Insert(0, new DirectMessage(response.RawAsJarray[i]));
                        //倒序插入
                        if (i == countOfMsg - 1)
                        {
                            _listbox.ScrollIntoView(_listbox.Items[countOfMsg - 1]);
                        }
                    }

                });
            }
                // Runs on success and failure alike so the worker's state is reset for its next
                // use.
                _getDirectMSG.RestState();
        }

        /// <summary>
        /// On success the text box is cleared and the list height and _oldH go back to 545 and 42,
        /// so the next SetMargin measures from the empty box. The returned message object is
        /// appended and the list scrolls to it.
        /// </summary>
        private void OnSendDMCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && _sendDM.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _prompt.MessageContent = "私信发送成功!";
                    _prompt.isShowed = true;

                    _textbox.Text = "";
                    _listbox.Height = 545;
                    _oldH = 42;

                    Messages.Add(new DirectMessage(response.RawAsJobject));
                    _listbox.ScrollIntoView(_listbox.Items[Messages.Count - 1]);
                });
            }
            _sendDM.RestState();
        }

        private void OnDelDMCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && _delDM.Error.StateCode == APIError.StateAPI.Completed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _prompt.MessageContent = "删除成功!";
                    _prompt.isShowed = true;

                    _textbox.Text = "";
                    _listbox.Height = 545;
                    _oldH = 42;

                    // The server echoes the deleted message, and its id picks the local entry to
                    // remove. The break right after Remove is needed because changing the
                    // collection inside foreach would throw on the next iteration.
                    var delid = response.RawAsJobject["id"].ToString();
                    foreach (var message in Messages)
                    {
                        if (message.id == delid)
                        {
                            Messages.Remove(message);
                            break;
                        }
                    }
                    // Guards the scroll, since the list may now be empty.
                    if (Messages.Count > 0)
                    {
                        _listbox.ScrollIntoView(_listbox.Items[Messages.Count - 1]);
                    }
                });
            }
            _delDM.RestState();
        }

        private void OnDelALLDMCompleted(HttpWorkerResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed && _delAll.Error.StateCode == APIError.StateAPI.Completed)
            {
                // Like the other callbacks, the prompt and the list are changed on the UI thread.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _prompt.MessageContent = "删除成功!";
                    _prompt.isShowed = true;
                    // Deleting the whole conversation empties the local list without reloading it.
                    Messages.Clear();
                });
            }
            _delAll.RestState();
        }
        #endregion


        #region Emotion
        /// <summary>
        /// Keeps the list's height in step with the growing text box. If the box grows from 42 to
        /// 70, deltaH is 28 and a 545-high list becomes 517; a shrinking box gives a negative
        /// delta, and the list grows. An unchanged height does nothing, and _oldH is updated before
        /// the dispatched resize runs.
        /// </summary>
        public void SetMargin(double tbHeight)
        {
            if (tbHeight != _oldH)
            {
                var deltaH = tbHeight - _oldH;
                _oldH = tbHeight;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _listbox.Height = _listbox.Height - deltaH;
                    if (Messages.Count > 0)
                    {
                        _listbox.ScrollIntoView(_listbox.Items[Messages.Count - 1]);
                    }
                });
            }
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
