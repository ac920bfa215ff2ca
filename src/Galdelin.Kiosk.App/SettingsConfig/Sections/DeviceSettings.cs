/*
 * Peripheral options: the POS terminal (type, connection, address, logs, automatic settlement),
 * the NFC and card readers, the dispenser, coin acceptor and barcode scanner. AutoSettlementTime is
 * the time of day of the settlement; it is stored through AutoSettlementTimeValue as an ISO 8601
 * duration, since TimeSpan has no XML form of its own.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SettingsConfig.Sections
{
    /// <summary>
    /// Every property stores into its private field through the base Set, which compares the old
    /// and new values and raises PropertyChanged only on a change, named after the calling
    /// property. Fields with no initializer start at their type's default: false, null, zero or
    /// TimeSpan.Zero. XmlSerializer writes the public read-write properties, so the TimeSpan is
    /// kept out and written through its string twin instead.
    /// </summary>
    [Serializable]
    public class DeviceSettings : SettingsSection
    {
        private bool _usePosTerminal;
        private string _posType;
        private string _posConnectionType;
        private string _posIpAddress;
        private string _posIpPort;
        private bool _enablePosLogs;
        private bool _enableAutoSettlement;
        /// <summary>
        /// The default of 1440 minutes is 24 × 60, one whole day.
        /// </summary>
        private int _autoSettlementPeriodMinutes = 1440;
        /// <summary>
        /// Left unset this is TimeSpan.Zero, which AutoSettlementTimeValue writes as "PT0S", that
        /// is midnight.
        /// </summary>
        private TimeSpan _autoSettlementTime;
        /// <summary>
        /// Starts at 60 seconds, unlike the command delay below, which starts at 0.
        /// </summary>
        private int _waitOperationTimeoutSeconds = 60;
        private int _posCommandDelayMilliseconds;
        private bool _useNfcReader;
        private string _cardReaderType;
        private string _cardReaderUrl;
        private string _dispenserType;
        private string _dispenserPort;
        private bool _useCoinAcceptor;
        private bool _useBarcodeScanner;
        private string _barcodeReaderPort;

        public bool UsePosTerminal { get => _usePosTerminal; set => Set(ref _usePosTerminal, value); }
        public string PosType { get => _posType; set => Set(ref _posType, value); }
        public string PosConnectionType { get => _posConnectionType; set => Set(ref _posConnectionType, value); }
        public string PosIpAddress { get => _posIpAddress; set => Set(ref _posIpAddress, value); }
        public string PosIpPort { get => _posIpPort; set => Set(ref _posIpPort, value); }
        public bool EnablePosLogs { get => _enablePosLogs; set => Set(ref _enablePosLogs, value); }
        public bool EnableAutoSettlement { get => _enableAutoSettlement; set => Set(ref _enableAutoSettlement, value); }
        public int AutoSettlementPeriodMinutes { get => _autoSettlementPeriodMinutes; set => Set(ref _autoSettlementPeriodMinutes, value); }

        /// <summary>
        /// Kept out of the XML so the value is written only once, through AutoSettlementTimeValue.
        /// </summary>
        [XmlIgnore]
        public TimeSpan AutoSettlementTime { get => _autoSettlementTime; set => Set(ref _autoSettlementTime, value); }

        /// <summary>
        /// The string form takes the element name AutoSettlementTime, so the file names the setting
        /// as the code does.
        /// </summary>
        [XmlElement("AutoSettlementTime")]
        public string AutoSettlementTimeValue
        {
            // For example 2 hours 30 minutes is written as "PT2H30M".
            get => XmlConvert.ToString(AutoSettlementTime);
            // Text that is not an ISO 8601 duration makes XmlConvert.ToTimeSpan throw a
            // FormatException, failing the load; a good value goes through AutoSettlementTime, so
            // PropertyChanged carries that name and not this one.
            set => AutoSettlementTime = XmlConvert.ToTimeSpan(value);
        }

        public int WaitOperationTimeoutSeconds { get => _waitOperationTimeoutSeconds; set => Set(ref _waitOperationTimeoutSeconds, value); }
        public int PosCommandDelayMilliseconds { get => _posCommandDelayMilliseconds; set => Set(ref _posCommandDelayMilliseconds, value); }
        public bool UseNfcReader { get => _useNfcReader; set => Set(ref _useNfcReader, value); }
        public string CardReaderType { get => _cardReaderType; set => Set(ref _cardReaderType, value); }
        public string CardReaderUrl { get => _cardReaderUrl; set => Set(ref _cardReaderUrl, value); }
        public string DispenserType { get => _dispenserType; set => Set(ref _dispenserType, value); }
        public string DispenserPort { get => _dispenserPort; set => Set(ref _dispenserPort, value); }
        public bool UseCoinAcceptor { get => _useCoinAcceptor; set => Set(ref _useCoinAcceptor, value); }
        public bool UseBarcodeScanner { get => _useBarcodeScanner; set => Set(ref _useBarcodeScanner, value); }
        public string BarcodeReaderPort { get => _barcodeReaderPort; set => Set(ref _barcodeReaderPort, value); }
    }
}
