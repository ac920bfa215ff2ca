/*
 * Holds how the kiosk reaches the cash desk: an on/off switch, a connection type, and the values
 * for both a serial link (COM port, baud rate) and a TCP link (IP address, port). Both groups are
 * kept whatever ConnectionType says, so switching type does not discard the other group's values.
 * Each setter ignores an unchanged value and otherwise stores it and raises PropertyChanged with
 * the property's name as a literal.
 */
using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace Galdelin.Kiosk.Modules.SettingsConfig.Sections
{
    public class CashDeskSettings : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Default 115200. Any int is stored, with no check against standard baud rates.
        /// </summary>
        private int _baudRate = 115200;

        /// <summary>
        /// Starts as an empty string, not null. The setter compares with string ==, which is
        /// ordinal, so null and empty differ and assigning null over empty raises a change.
        /// </summary>
        private string _comPort = string.Empty;

        private string _ipAddress = "127.0.0.1";

        private int _tcpPort = 7000;
        
        private bool _enableCashDesk;

        /// <summary>
        /// No initializer, so it starts at value 0, which is CashDeskConnectionType.ComPort.
        /// </summary>
        private CashDeskConnectionType _connectionType;


        #endregion

        #region public properties
        public bool EnableCashDesk
        {
            get => _enableCashDesk;
            set
            {
                if (_enableCashDesk== value)
                {
                    return;
                }

                _enableCashDesk = value;
                NotifyPropertyChanged("EnableCashDesk");
            }
        }

        public CashDeskConnectionType ConnectionType
        {
            get => _connectionType;
            set
            {
                if (_connectionType == value)
                {
                    return;
                }

                _connectionType = value;
                NotifyPropertyChanged("ConnectionType");
            }
        }

        public int BaudRate
        {
            get => _baudRate;
            set
            {
                if (_baudRate == value)
                {
                    return;
                }

                _baudRate = value;
                NotifyPropertyChanged("BaudRate");
            }
        }

        public string ComPort
        {
            get => _comPort;
            set
            {
                if (_comPort == value)
                {
                    return;
                }

                _comPort = value;
                NotifyPropertyChanged("ComPort");
            }
        }

        public string IpAddress
        {
            get => _ipAddress;
            set
            {
                if (_ipAddress == value)
                {
                    return;
                }

                _ipAddress = value;
                NotifyPropertyChanged("IpAddress");
            }
        }

        public int TcpPort
        {
            get => _tcpPort;
            set
            {
                if (_tcpPort == value)
                {
                    return;
                }

                _tcpPort = value;
                NotifyPropertyChanged("TcpPort");
            }
        }
        
	    #endregion

        #region Events

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Events
    }
}
