/*
 * Describes a configuration update for the terminal as a tree of plain data objects. The root
 * holds an optional user id and one optional section for each area: network, screen, logging,
 * printers, validator, devices, shutdown schedule, payments, statistics, barcode scanner, service
 * menu, health monitors, startup scripts and cash desk. No type here has behaviour or validation,
 * so every range or pairing rule lies with the code that reads the object. Every value is a
 * nullable value type or a reference, so a sender can fill only the fields it means to send and
 * leave the rest null. The two using aliases fix which EncashmentCheckType and RestartType enums
 * the short names bind to below.
 */
using System;
using System.Collections.Generic;
using Gma.QrCodeNet.Encoding;
using Galdelin.Kiosk.Data.Enums.Settings;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using Interfaces.BarcodeReader.Enums;
using Garvifen.BusinessObjects.ATCommands;
using EncashmentCheckType = SettingsConfig.Sections.EncashmentCheckType;
using RestartType = Galdelin.Kiosk.Interfaces.BarcodeReader.Enums.RestartType;

namespace Galdelin.Kiosk.Processing.Model
{
    /// <summary>
    /// Root of the update, and any of its sections may be null. Every class in this tree carries
    /// [Serializable] because runtime serialization of an object graph requires the attribute on
    /// each type it reaches, not only on the root.
    /// </summary>
    [Serializable]
    public class UpdateConfigurationCommand
    {
        public int? UserId { get; set; }
        public NetworkConfiguration NetworkConfiguration { get; set; }
        public UiConfiguration UiConfiguration { get; set; }
        public LoggerConfiguration LoggerConfiguration { get; set; }
        public PrintersConfiguration PrintersConfiguration { get; set; }
        public ValidatorConfiguration ValidatorConfiguration { get; set; }
        public DeviceConfiguration DeviceConfiguration { get; set; }
        public TerminalActivity TerminalActivity { get; set; }
        public PaymentsSettings PaymentsSettings { get; set; }
        public StatisticsSettings StatisticsSettings { get; set; }
        public BarcodeReaderSettings BarcodeReaderSettings { get; set; }
        public ServiceMenuSettings ServiceMenuSettings { get; set; }
        public HealthSettings HealthSettings { get; set; }
        public StartupScriptsSettings StartupScriptsSettings { get; set; }
        public CashDeskSettings CashDeskSettings { get; set; }
    }

    /// <summary>
    /// Link settings that mix units: ConnectionTimeout is a TimeSpan, while SendTimeout,
    /// PriorityCheckFrequency and PingCheckInterval are bare ints, so converting between them needs
    /// each field's own unit.
    /// </summary>
    [Serializable]
    public class NetworkConfiguration
    {
        public TimeSpan? ConnectionTimeout { get; set; }
        public int? RetryCount { get; set; }
        public bool? EnableRouteUpdating { get; set; }
        public int? SendTimeout { get; set; }
        public bool? EnableModemReset { get; set; }
        public bool? NeedGetPhoneNumberFromOperator { get; set; }
        public int? PriorityCheckFrequency { get; set; }
        public string KioskApiURL { get; set; }
        public bool? EnablePingCheck { get; set; }
        public int? PingCheckInterval { get; set; }
        /// <summary>
        /// Can be null or an empty list, and these are two different states of this property that
        /// nothing here merges.
        /// </summary>
        public List<ATCommandData> ATCommands { get; set; }
    }

    /// <summary>
    /// Screen, skin, language and UI hang-monitoring settings. The int fields accept any value of
    /// their type, because nothing here checks ranges such as a negative UiScale or FreezeDuration.
    /// </summary>
    [Serializable]
    public class UiConfiguration
    {
        public bool? AdvertisementPlayerEnabled { get; set; }
        public bool? WideFormatMonitor { get; set; }
        public string Skin { get; set; }
        public string SettingAboveSkin { get; set; }
        public int? LightThemeFrom { get; set; }
        public int? LightThemeTo { get; set; }
        public bool? DisableAutoSkinSwitching { get; set; }
        public string Language { get; set; }
        public int? FreezeDuration { get; set; }
        public bool? NeedToFreezeServicesPage { get; set; }
        public bool? EnableShiftScreenContent { get; set; }
        public int? ShiftScreenContentSize { get; set; }
        public int? ShiftScreenContentInterval { get; set; }
        public bool? EnableHangMonitoring { get; set; }
        public int? HangMonitoringIntervalCheck { get; set; }
        public int? HangMonitoringIntervalWaitDefalutPage { get; set; }
        public int? HangMonitoringIntervalUiThreadWait { get; set; }
        public bool? SetDispalyResulitionAfrterStart { get; set; }
        /// <summary>
        /// The width, height and bits-per-pel fields are unsigned, so a negative resolution or
        /// colour depth cannot be represented.
        /// </summary>
        public uint? MainDisplayResolutionWidth { get; set; }
        public uint? MainDisplayResolutionHeight { get; set; }
        public uint? MainDisplayResolutionBitsPerPel { get; set; }
        public ClickHandlerType? KeyboardClickHandlerType { get; set; }
        public bool? AutoUiScale { get; set; }
        public int? UiScale { get; set; }
    }

    /// <summary>
    /// Two independent nullable flags, so either one can be sent alone.
    /// </summary>
    [Serializable]
    public class ValidatorConfiguration
    {
        public bool? SecureMode { get; set; }
        public bool? BlockValidatorOnError { get; set; }
    }

    /// <summary>
    /// Device ports and options. The number fields name their own units (minutes, seconds,
    /// milliseconds), while AutoSettlementTime is a separate TimeSpan, so the two settlement fields
    /// cannot be compared without conversion.
    /// </summary>
    [Serializable]
    public class DeviceConfiguration
    {
        public string DispenserType { get; set; }
        public string DispenserPort { get; set; }
        public string CardReaderUrl { get; set; }
        public bool? UseNfcReader { get; set; }
        public bool? UseCoinAcceptor { get; set; }
        public bool? UseBarcodeScanner { get; set; }
        public string BarcodeReaderPort { get; set; }
        public bool? UsePosTerminal { get; set; }
        public bool? EnablePosLogs { get; set; }
        public bool? EnableAutoSettlement { get; set; }
        public int? AutoSettlementPeriodMinutes { get; set; }
        public int? WaitOperationTimeoutSeconds { get; set; }
        public TimeSpan? AutoSettlementTime { get; set; }
        public int? PosCommandDelayMilliseconds { get; set; }
    }

    /// <summary>
    /// Printer is a nested section that can be null on its own, apart from the flags beside it.
    /// </summary>
    [Serializable]
    public class PrintersConfiguration
    {
        public PrinterTypeSettings Printer { get; set; }
        public bool? WorkWithoutPrinter { get; set; }
        public bool? UsePrinterManager { get; set; }
        public int? EncashCheckCount { get; set; }
        public EncashmentCheckType? EncashmentCheckType { get; set; }
        /// <summary>
        /// Typed with the QR encoder library's ErrorCorrectionLevel enum, so only that library's
        /// levels fit here.
        /// </summary>
        public ErrorCorrectionLevel? QrErrorCorrectionLevel { get; set; }
        public bool? ShowAddPrintersButtons { get; set; }
        public bool? PrintAsRasterImage { get; set; }
    }

    /// <summary>
    /// Log retention and buffering values. As ints they can hold zero or negatives, and nothing in
    /// this type rejects them.
    /// </summary>
    [Serializable]
    public class LoggerConfiguration
    {
        public int? CleanLogsEveryMonthPeriod { get; set; }
        public int? CleanDbLogsEveryMonthPeriod { get; set; }
        public bool? DbLoggerEnabled { get; set; }
        public int? DbLoggerBufferSize { get; set; }
        public bool? EnableLogUsedRam { get; set; }
        public int? LogUsedRamInterval { get; set; }
    }

    /// <summary>
    /// Per-printer settings held by PrintersConfiguration.Printer. The two margins and CharSize are
    /// unchecked ints.
    /// </summary>
    [Serializable]
    public class PrinterTypeSettings
    {
        public string Port { get; set; }
        public bool? UseCommands { get; set; }
        public bool? CutAfterPrint { get; set; }
        public bool? PrintAsImage { get; set; }
        public bool? CheckStatus { get; set; }
        public int? CharSize { get; set; }
        public int? PrinterMarginLeft { get; set; }
        public int? PrinterMarginRight { get; set; }
    }

    /// <summary>
    /// Holds two independent TimeSpans. Nothing here ensures that ShutDownEventEndTime comes after
    /// ShutDownEventTime, or that either is set when ShutDownEventEnabled is true.
    /// </summary>
    [Serializable]
    public class TerminalActivity
    {
        public bool? ShutDownEventEnabled { get; set; }
        public bool? ShutDownEnabled { get; set; }
        public TimeSpan? ShutDownEventTime { get; set; }
        public TimeSpan? ShutDownEventEndTime { get; set; }
    }

    [Serializable]
    public class PaymentsSettings
    {
        public bool? NeedToSendUndeliveredPaymentsBeforeValidation { get; set; }
        public int? PaymentSignKeySize { get; set; }
    }

    /// <summary>
    /// A statistics switch and its send interval. The interval can be sent without the switch, and
    /// the switch without the interval.
    /// </summary>
    [Serializable]
    public class StatisticsSettings
    {
        public bool? EnableServicesStatistic { get; set; }
        public int? ServicesStatisticSendInterval { get; set; }
    }

    /// <summary>
    /// Scanner options typed with the barcode reader interface enums. Some properties share their
    /// enum's name, such as BeepType, which C# allows.
    /// </summary>
    [Serializable]
    public class BarcodeReaderSettings
    {
        public bool? UseBarcodeReader { get; set; }
        public bool? EnableTimeoutBetweenSameDecodes { get; set; }
        public bool? PowerOnBeep { get; set; }
        public bool? EnableGoodReadBeep { get; set; }
        public BeepType? BeepType { get; set; }
        public BeepVolume? BeepVolume { get; set; }
        public ConvertCase? ConvertCase { get; set; }
        public ParityCheck? ParityCheck { get; set; }
        public DataBits? DataBits { get; set; }
        public StopBits? StopBits { get; set; }
        /// <summary>
        /// The session timeout is a uint, but the two timeouts below are ushort, which caps them at
        /// 65535.
        /// </summary>
        public uint? DecodeSessionTimeout { get; set; }
        public ushort? TimeoutBetweenDecodes { get; set; }
        public ushort? TimeoutBetweenDecodesSameBarcode { get; set; }
        public USBCountryKeyboardType? USBCountryKeyboardType { get; set; }
        public Illumination? Illumination { get; set; }
        public Sensitivity? Sensitivity { get; set; }
        public bool? TransmitProgrammingBarcodeData { get; set; }
        /// <summary>
        /// Reuses the BeepVolume enum, so the voice prompt has the same volume levels as the beep.
        /// </summary>
        public BeepVolume? GoodReadVoicePromptVolume { get; set; }
        public Modes? ScanerMode { get; set; }
        public AreaDecoding? AreaDecoding { get; set; }
        /// <summary>
        /// The area edges are bytes, so each bound runs from 0 to 255 and cannot be negative.
        /// </summary>
        public byte? TopAreaDecoding { get; set; }
        public byte? BottomAreaDecoding { get; set; }
        public byte? LeftAreaDecoding { get; set; }
        public byte? RightAreaDecoding { get; set; }
        public bool? Enable1DSymbologies { get; set; }
        public bool? Enable2DSymbologies { get; set; }
        public bool? EnableVideoReverse { get; set; }
    }

    [Serializable]
    public class ServiceMenuSettings
    {
        public bool? UsePopUpForConfirmExitFromServiceMenu { get; set; }
    }

    /// <summary>
    /// Startup script options. The interval and burst ints are not range-checked here, so zero or
    /// negative values are representable.
    /// </summary>
    [Serializable]
    public class StartupScriptsSettings
    {
        public bool? ManageStartx { get; set; }
        public bool? AlwaysSyncStartxService { get; set; }
        public bool? UseFastDiskWriteback { get; set; }
        public int? KernelWritebackIntervalSeconds { get; set; }
        public int? JournaldSyncIntervalSeconds { get; set; }
        public int? JournaldRateLimitIntervalSeconds { get; set; }
        public int? JournaldRateLimitBurst { get; set; }
    }

    /// <summary>
    /// Holds serial fields (ComPort, BaudRate) and network fields (IpAddress, TcpPort) side by
    /// side. Nothing in the type ties which of them are filled to ConnectionType, and TcpPort
    /// accepts any int, not just 0 to 65535.
    /// </summary>
    [Serializable]
    public class CashDeskSettings
    {
        public bool? EnableCashDesk { get; set; }
        public CashDeskConnectionType? ConnectionType { get; set; }
        public int? BaudRate { get; set; }
        public string ComPort { get; set; }
        public string IpAddress { get; set; }
        public int? TcpPort { get; set; }
    }

    /// <summary>
    /// Each monitor pairs an enable flag with its own RestartType, so different faults can ask for
    /// different restart kinds. RestartType here is the barcode reader enum chosen by the alias
    /// above.
    /// </summary>
    [Serializable]
    public class HealthSettings
    {
        public bool? EnableCircuitRebootMonitor { get; set; }
        public int? CircuitRebootMonitorFrequency { get; set; }
        public int? CircuitRebootMonitorTimeout { get; set; }
        public RestartType? CircuitMonitorRestartType { get; set; }
        public bool? EnableThreadPoolMonitor { get; set; }
        public int? ThreadPoolMonitorFrequency { get; set; }
        /// <summary>
        /// A plain int, so a percentage outside 0 to 100 is not rejected here. The same holds for
        /// HeartbeatSlowThresholdPercentage.
        /// </summary>
        public int? MinThreadPoolMonitorAvailabilityPercent { get; set; }
        public RestartType? ThreadPoolMonitorRestartType { get; set; }
        public bool? EnableRebootOnHeartbeatSlow { get; set; }
        public int? HeartbeatSlowThresholdPercentage { get; set; }
        public RestartType? HeartbeatSlowRestartType { get; set; }
        public bool? EnableFrontendWatchdog { get; set; }
        public RestartType? FrontendWatchdogFreezeRestartType { get; set; }
        public bool? TryReloadPageOnFrontendFrezeDetected { get; set; }
        public int? WindowCreationTimeoutMinutes { get; set; }
        public RestartType? WindowCreationRestartType { get; set; }
    }
}
