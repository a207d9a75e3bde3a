/*
 * Base for bindable models: it holds the PropertyChanged event, and derived classes report a
 * change by passing the property's name to NotifyPropertyChanged, which does nothing when no
 * handler is attached.
 */
using System;
using System.ComponentModel;
using ImageTools;
namespace dratania.Models
{
    public class InfoBase : INotifyPropertyChanged
    {

        #region 属性绑定通知
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Derived models raise the event through this method.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName){
            if (null != PropertyChanged) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

}
