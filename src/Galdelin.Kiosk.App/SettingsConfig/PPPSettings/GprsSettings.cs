/*
 * Describes dial-up profiles for mobile data. Each GprsSetting holds one network's codes, init
 * command, dial number, credentials and two '|'-separated command lists. GprsSettings wraps a
 * versioned array of these profiles and notifies when the version or the array changes. The
 * profiles themselves raise no events.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SettingsConfig.PPPSettings
{
    [Serializable]
    public class GprsSetting
    {
        public string Name { get; set; }
        public string MCC { get; set; }
        public string MNC { get; set; }
        public string InitializeCommand { get; set; }
        public string Number { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Команды для запроса баланса. 
        /// </summary>
        public string BalanceCommands { get; set; }
        /// <summary>
        /// Команды для запроса номера телефона
        /// </summary>
        public string PhoneNumberCommands { get; set; }
        #region Ignored properties

        /// <summary>
        /// Команды для запроса баланса в виде массива. 
        /// </summary>
        [XmlIgnore]
        public string[] BalanceCommandsArray
        {
            // A null string is treated as empty, and empty pieces are dropped, so "A|B||C" gives
            // ["A","B","C"] and null gives an empty array. The array is rebuilt on every read.
            get { return (BalanceCommands ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        /// <summary>
        /// Команды для запроса номера телефона в виде массива
        /// </summary>
        [XmlIgnore]
        public string[] PhoneNumberCommandsArray
        {
            get { return (PhoneNumberCommands ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        #endregion
    }

    [Serializable]
    public class GprsSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Version starts at 1. Settings starts as null, so readers must handle a missing array
        /// until one is set or loaded.
        /// </summary>
        private int _version = 1;
        private GprsSetting[] settings = default;
        public int Version
        {
            get { return _version; }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    NotifyPropertyChanged("Version");
                }
            }
        }
        public GprsSetting[] Settings
        {
            get { return settings; }
            set
            {
                // Arrays are compared by reference, so assigning a new array always notifies.
                // Changing elements inside the current array raises no event.
                if (settings != value)
                {
                    settings = value;
                    NotifyPropertyChanged("Settings");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
