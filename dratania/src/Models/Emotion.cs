/*
 * Holds one emotion icon for binding: a position number, a Text string and an image path. Only
 * FileName raises PropertyChanged, so changes to Postion and Text are not reported to bound views.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace dratania.Models
{
    public class Emotion : INotifyPropertyChanged
    {
        public Emotion()
        { 
        }


        public int Postion { get; set; }
        private string _fileName;
        public string FileName
        {
            get { return _fileName; }
            // Stores the name under "/Images/Emotion/", so "1.png" becomes
            // "/Images/Emotion/1.png"; writing the value read back into the setter adds the prefix
            // a second time.
            set { _fileName = "/Images/Emotion/" + value; this.NotifyPropertyChanged("FileName"); }
        }
        public string Text { get; set; }


        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
