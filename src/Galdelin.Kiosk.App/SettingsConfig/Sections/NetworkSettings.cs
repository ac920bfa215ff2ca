/*
 * Network options: the processing server's address, connection loss handling (timeouts, retries,
 * reboot, hibernation and BIOS restart), modem and ping checks, the interface priorities and the
 * AT commands the service menu can send. TimeSpan has no XML form of its own, so ConnectionTimeout
 * is stored through ConnectionTimeoutValue as an ISO 8601 duration.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Garvifen.BusinessObjects.ATCommands;
using SettingsConfig.PPPSettings;

namespace SettingsConfig.Sections
{
    /// <summary>
    /// Each property writes through the base Set, so PropertyChanged is raised only when the new
    /// value differs. For the array and the list that test is reference equality, so editing an
    /// element in place raises nothing while assigning an equal new copy does. The defaults give a
    /// five-minute connection timeout, three retries, route updating on and most intervals at 30 or
    /// 60; ModemSettings and ATCommands start as empty objects, but InterfaceSettings starts null.
    /// </summary>
    [Serializable]
    public class NetworkSettings : SettingsSection
    {
        private string _kioskApiURL;
        /// <summary>
        /// Five minutes, written into the file as "PT5M".
        /// </summary>
        private TimeSpan _connectionTimeout = TimeSpan.FromMinutes(5);
        private int _retryCount = 3;
        private int _sendTimeout = 60;
        private int _rebootTimeout = 30;
        private int _connectionCheckFrequency = 30;
        private int _priorityCheckFrequency = 60;
        private int _resetConnectionTimeout = 10;
        private int _balanceCheckInterval = 60;
        private bool _useModem;
        /// <summary>
        /// Route updating is the only switch on by default; every other bool here starts false.
        /// </summary>
        private bool _enableRouteUpdating = true;
        private bool _enableModemReset;
        private bool _needGetPhoneNumberFromOperator;
        private bool _enablePingCheck;
        private int _pingCheckInterval = 60;
        private bool _useSuspendRestartMethod;
        private bool _useHibernationRestart;
        private int _hibernationRestartTimeout = 10;
        private bool _useBiosRestart;
        private int _biosRestartTimeout = 10;
        /// <summary>
        /// With no initializer this starts at 0, unlike the two restart timeouts above, which start
        /// at 10.
        /// </summary>
        private int _biosRestartMinutesTimespan;
        /// <summary>
        /// A ready ModemSettings object means a file without that element still leaves a non-null
        /// value, as XmlSerializer only sets properties whose elements it finds.
        /// </summary>
        private ModemSettings _modemSettings = new ModemSettings();
        /// <summary>
        /// The one collection here that starts null, so code reading InterfaceSettings must allow
        /// for a missing value.
        /// </summary>
        private NetworkInterfaceSetting[] _interfaceSettings;
        /// <summary>
        /// Items added to this list in place do not raise PropertyChanged; only assigning a
        /// different list does.
        /// </summary>
        private List<ATCommandData> _atCommands = new();

        public string KioskApiURL { get => _kioskApiURL; set => Set(ref _kioskApiURL, value); }

        /// <summary>
        /// Hidden from XmlSerializer so that only the ISO 8601 string form reaches the file.
        /// </summary>
        [XmlIgnore]
        public TimeSpan ConnectionTimeout { get => _connectionTimeout; set => Set(ref _connectionTimeout, value); }

        /// <summary>
        /// Stored under the element name ConnectionTimeout, matching the TimeSpan property it
        /// stands for.
        /// </summary>
        [XmlElement("ConnectionTimeout")]
        public string ConnectionTimeoutValue
        {
            // For instance 90 seconds is written "PT1M30S".
            get => XmlConvert.ToString(ConnectionTimeout);
            // A value that does not parse as a duration throws FormatException; a parsed one is
            // set through ConnectionTimeout, so that property's name is the one raised.
            set => ConnectionTimeout = XmlConvert.ToTimeSpan(value);
        }

        public int RetryCount { get => _retryCount; set => Set(ref _retryCount, value); }
        public int SendTimeout { get => _sendTimeout; set => Set(ref _sendTimeout, value); }
        public int RebootTimeout { get => _rebootTimeout; set => Set(ref _rebootTimeout, value); }
        public int ConnectionCheckFrequency { get => _connectionCheckFrequency; set => Set(ref _connectionCheckFrequency, value); }
        public int PriorityCheckFrequency { get => _priorityCheckFrequency; set => Set(ref _priorityCheckFrequency, value); }
        public int ResetConnectionTimeout { get => _resetConnectionTimeout; set => Set(ref _resetConnectionTimeout, value); }
        public int BalanceCheckInterval { get => _balanceCheckInterval; set => Set(ref _balanceCheckInterval, value); }
        public bool UseModem { get => _useModem; set => Set(ref _useModem, value); }
        public bool EnableRouteUpdating { get => _enableRouteUpdating; set => Set(ref _enableRouteUpdating, value); }
        public bool EnableModemReset { get => _enableModemReset; set => Set(ref _enableModemReset, value); }
        public bool NeedGetPhoneNumberFromOperator { get => _needGetPhoneNumberFromOperator; set => Set(ref _needGetPhoneNumberFromOperator, value); }
        public bool EnablePingCheck { get => _enablePingCheck; set => Set(ref _enablePingCheck, value); }
        public int PingCheckInterval { get => _pingCheckInterval; set => Set(ref _pingCheckInterval, value); }
        public bool UseSuspendRestartMethod { get => _useSuspendRestartMethod; set => Set(ref _useSuspendRestartMethod, value); }
        public bool UseHibernationRestart { get => _useHibernationRestart; set => Set(ref _useHibernationRestart, value); }
        public int HibernationRestartTimeout { get => _hibernationRestartTimeout; set => Set(ref _hibernationRestartTimeout, value); }
        public bool UseBiosRestart { get => _useBiosRestart; set => Set(ref _useBiosRestart, value); }
        public int BiosRestartTimeout { get => _biosRestartTimeout; set => Set(ref _biosRestartTimeout, value); }
        public int BiosRestartMinutesTimespan { get => _biosRestartMinutesTimespan; set => Set(ref _biosRestartMinutesTimespan, value); }
        public ModemSettings ModemSettings { get => _modemSettings; set => Set(ref _modemSettings, value); }
        public NetworkInterfaceSetting[] InterfaceSettings { get => _interfaceSettings; set => Set(ref _interfaceSettings, value); }
        public List<ATCommandData> ATCommands { get => _atCommands; set => Set(ref _atCommands, value); }
    }
}
