/*
 * Forms the root object that XmlSerializer writes to and reads from the storage file, holding the
 * version number and the member objects AfterStart, Settings and ValidatorData. Each member setter
 * raises PropertyChanged with the member's name, but only when the whole member object is
 * replaced; changes inside a member are reported by that member's own event. ProzoraImages is kept
 * in memory only and never reaches the file.
 */
using Galdelin.Kiosk.Modules.LocalStorage.StorageMembers;
using Serilog;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Galdelin.Kiosk.Modules.LocalStorage
{
    [Serializable]
    public class Storage : INotifyPropertyChanged
    {
        /// <summary>
        /// The version the manager compares stored files against; a loaded Storage with a lower
        /// Version is migrated and saved with this value.
        /// </summary>
        private static int _currentVersion = 4;
        public static int CurrentVersion 
        {
            get => _currentVersion;
            set => _currentVersion = value;
        }

        /// <summary>
        /// Stays 0 when the file has no Version element, so such a file counts as older than
        /// CurrentVersion.
        /// </summary>
        public int Version { get; set; } = 0;


        private AfterStart _afterStart = new AfterStart();
        public AfterStart AfterStart
        {
            get => _afterStart;
            set
            {
                _afterStart = value;
                NotifyPropertyChanged("AfterStart");
            }
        }


        /// <summary>
        /// налаштування
        /// </summary>
        private Settings _settings = new Settings();
        public Settings Settings
        {
            get => _settings;
            set
            {
                _settings = value;
                NotifyPropertyChanged("Settings");
            }
        }

        /// <summary>
        /// зображення для таймерного вікна (реклама пока кіоск не використовується)
        /// </summary>
        [XmlIgnore]
        private ProzoraImages _prozoraImages = new ProzoraImages();

        [XmlIgnore]
        public ProzoraImages ProzoraImages
        {
            get => _prozoraImages;
            set
            {
                _prozoraImages = value;
                NotifyPropertyChanged("ProzoraImages");
            }
        }

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private ValidatorData _validatorData = new ValidatorData();
        /// <summary>
        /// данные зарегистрированной банковской карты
        /// </summary>
        public ValidatorData ValidatorData
        {
            get => _validatorData;
            set
            {
                _validatorData = value;
                NotifyPropertyChanged("ValidatorData");
            }
        }
    }
}
