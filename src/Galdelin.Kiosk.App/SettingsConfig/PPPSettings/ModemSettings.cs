/*
 * Records the modem brand in use and whether its setup was done manually, and notifies listeners
 * only when either value actually changes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SettingsConfig.PPPSettings
{
    [Serializable]
    public class ModemSettings : INotifyPropertyChanged
    {
        private string brand;
        /// <summary>
        /// Brand starts as null and IsConfiguredManually starts as false until they are set or
        /// loaded.
        /// </summary>
        private bool isConfiguredManually = false;
        public string Brand
        {
            get { return brand; }
            set
            {
                if (brand != value)
                {
                    brand = value;
                    NotifyPropertyChanged("Brand");
                }
            }
        }
        public bool IsConfiguredManually
        {
            get { return isConfiguredManually; }
            set
            {
                if (isConfiguredManually != value)
                {
                    isConfiguredManually = value;
                    NotifyPropertyChanged("IsConfiguredManually");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The method is virtual, so a derived class can change how notifications are raised.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
