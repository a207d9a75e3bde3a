/*
 * Holds the display strings for one user entry in a form that data bindings can follow. Every
 * property setter stores the value and then raises PropertyChanged with that property's own name,
 * so any bound element reads the new value. The event fires even when the new value equals the old
 * one. All values are kept as strings, including sizes and image locations.
 */
using System.ComponentModel;
using System.Windows;

namespace dratania.Models
{
    public class UIBandingElement : INotifyPropertyChanged
    {
        public enum UIElmentSelector
        {
            AdditionButton,
            NoAdditionButton
        }

        /// <summary>
        /// These two hold, as text, the names of two System.Windows.Visibility members.
        /// </summary>
        public const string Collapsed = "Collapsed";
        public const string Visible = "Visible";

        #region Property:
        private string _userInfoStr;
        public string UserInfoStr
        {
            get { return _userInfoStr; }
            // The name passed here must spell the property exactly, because a binding matches the
            // event's name against its path; a misspelt name leaves the UI showing the old value.
            set { _userInfoStr = value; NotifyPropertyChanged("UserInfoStr"); }
        }

        private string _followYou;
        public string FollowYou
        {
            get { return _followYou; }
            set { _followYou = value; NotifyPropertyChanged("FollowYou"); }
        }

        private string _statusCount;
        public string StatusCount
        {
            get { return _statusCount; }
            set { _statusCount = value; NotifyPropertyChanged("StatusCount"); }
        }

        private string _resportsComments;
        public string ResportsComments
        {
            get { return _resportsComments; }
            set { _resportsComments = value; NotifyPropertyChanged("ResportsComments"); }
        }

        private string _verifiedImage;
        public string VerifiedImage
        {
            get { return _verifiedImage; }
            set { _verifiedImage = value; NotifyPropertyChanged("VerifiedImage"); }
        }

        private string _thumbnailImage;

        public string ThumbnailImage
        {
            get { return _thumbnailImage; }
            set { _thumbnailImage = value; NotifyPropertyChanged("ThumbnailImage"); }
        }

        private string _retweetStatus;
        public string RetweetStatus
        {
            get { return _retweetStatus; }
            set { _retweetStatus = value; NotifyPropertyChanged("RetweetStatus"); }
        }

        /// <summary>
        /// The backing field is spelt differently from the property; bindings only see the string
        /// passed to NotifyPropertyChanged.
        /// </summary>
        private string _addtitionButton;
        public string AdditionButton
        {
            get { return _addtitionButton; }
            set
            {
                _addtitionButton = value; NotifyPropertyChanged("AdditionButton");
            }
        }

        /// <summary>
        /// TextWidth and TextHeight are strings too, so any numeric use has to parse them.
        /// </summary>
        private string _textWidth;

        public string TextWidth
        {
            get { return _textWidth; }
            set { _textWidth = value; NotifyPropertyChanged("TextWidth"); }
        }

        private string _textHeight;

        public string TextHeight
        {
            get { return _textHeight; }
            set { _textHeight = value; NotifyPropertyChanged("TextHeight"); }
        }

        private string _profileImage;

        public string ProfileImage
        {
            get { return _profileImage; }
            set { _profileImage = value; NotifyPropertyChanged("ProfileImage"); }
        }

        #endregion

        #region NotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            // With no subscriber the event is null, so this check avoids a NullReferenceException
            // when nothing is bound yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
