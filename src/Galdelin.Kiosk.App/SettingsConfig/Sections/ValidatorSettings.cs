/*
 * Holds the bill validator options and raises PropertyChanged for each one. These cover the
 * selected validator, secure mode, cassette capacity, two delay values, blocking on error, and
 * whether the kiosk may work without a validator. Every setter returns early on an unchanged
 * value, so listeners hear only real changes.
 */
using System;
using System.ComponentModel;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class ValidatorSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Fields without initialisers start as false or null. A new instance therefore has no
        /// validator selected, secure mode off, and work without a validator disallowed.
        /// </summary>
        private bool _allowWorkWithOutValidator;
        private string _selectedValidator;
        private bool _secureMode;
        /// <summary>
        /// The capacity defaults to 1000. Its setter does no range check, so zero or negative
        /// values are stored as given.
        /// </summary>
        private int _casetteCapacity = 1000;
        public string SelectedValidator
        {
            get { return _selectedValidator; }
            set
            {
                if (_selectedValidator == value) { return; }
                _selectedValidator = value;
                NotifyPropertyChanged("SelectedValidator");
            }
        }

        public bool SecureMode
        {
            get { return _secureMode; }
            set
            {
                if (_secureMode == value) { return; }
                _secureMode = value;
                NotifyPropertyChanged("SecureMode");
            }
        }

        /// <summary>
        /// Емкисный этопы.
        /// </summary>
        public int CasetteCapacity
        {
            get { return _casetteCapacity; }
            set
            {
                if (_casetteCapacity == value) { return; }
                _casetteCapacity = value;
                NotifyPropertyChanged("CasetteCapacity");
            }
        }
        /// <summary>
        /// Both delays default to 200 here and 30 for _jammDelay. Their setters accept any int.
        /// </summary>
        private int _flDelay = 200;

        public bool AllowWorkWithOutValidator
        {
            get { return _allowWorkWithOutValidator; }
            set
            {
                if (_allowWorkWithOutValidator == value) { return; }
                _allowWorkWithOutValidator = value;
                NotifyPropertyChanged("AllowWorkWithOutValidator");
            }
        }

        public int FlDelay
        {
            get { return _flDelay; }
            set
            {
                if (_flDelay == value) { return; }
                _flDelay = value;
                NotifyPropertyChanged("FlDelay");
            }
        }

        private int _jammDelay = 30;

        public int JammDelay
        {
            get { return _jammDelay; }
            set
            {
                if (_jammDelay == value) { return; }
                _jammDelay = value;
              
                NotifyPropertyChanged("JammDelay");
            }
        }

        /// <summary>
        /// Blocking on error is the only Boolean here that defaults to true.
        /// </summary>
        private bool _blockValidatorOnError = true;

        public bool BlockValidatorOnError
        {
            get { return _blockValidatorOnError; }
            set
            {
                if (_blockValidatorOnError == value) { return; }
                _blockValidatorOnError = value;

                NotifyPropertyChanged("BlockValidatorOnError");
            }
        }


        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string nameValue)
        {
            // Copying the delegate keeps an unsubscribe made during notification from leaving a
            // null handler to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(nameValue));
        }
        #endregion
    }
}
