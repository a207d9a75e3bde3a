/*
 * Row view model for one account in an account list. It builds a UserDetails from the account's
 * raw JSON and a cache path and exposes whether this account is the current one as a Visibility.
 * Changes to that flag raise PropertyChanged so a bound view can update.
 */
using dratania.Models;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Windows;

namespace dratania.ViewModels
{
    public class AccountManagerUnit : INotifyPropertyChanged
    {
        public UserDetails AccountInfo { get; private set; }

        private Visibility _isCurrentUserVisible;

        /// <summary>
        /// This constructor never sets IsCurrentUserVisible, so it keeps the default Visibility
        /// value, which is Visible.
        /// </summary>
        public AccountManagerUnit(JToken rawData, string cachePath)
        {
            AccountInfo = new UserDetails(rawData, cachePath);  
        }

        public AccountManagerUnit(JToken rawData, string cachePath,string currentUserId)
        {
            AccountInfo = new UserDetails(rawData, cachePath);
            // The comparison uses the id parsed into UserDetails, so only an exact string match
            // shows the marker and every other account gets Collapsed.
            if (AccountInfo.UserInfo.id == currentUserId)
                IsCurrentUserVisible = Visibility.Visible;
            else
                IsCurrentUserVisible = Visibility.Collapsed;

        }

        public Visibility IsCurrentUserVisible
        {
            get { return _isCurrentUserVisible; }
            // Raises PropertyChanged on every assignment, even when the value does not change.
            set { _isCurrentUserVisible = value; NotifyPropertyChanged("IsCurrentUserVisible"); }
        }

        public event PropertyChangedEventHandler PropertyChanged; 
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
