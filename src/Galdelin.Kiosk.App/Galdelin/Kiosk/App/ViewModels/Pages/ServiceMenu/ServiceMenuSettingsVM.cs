/*
 * Exposes every section of the terminal's settings to the service-menu view as DotNetify reactive
 * properties, so each field can be shown and edited in place. The constructor calls InitSettings,
 * which runs one Bind method per section. Most Bind methods pair a property with a getter and a
 * setter lambda on the section object held by SettingsManager, so edits go back into that same
 * object. The scheduled power events work differently: they are copied out of the task array into
 * flat properties when the screen opens. On Dispose they are rebuilt into a new array, and the
 * whole configuration is then saved through SettingsManager.
 */
using Galdelin.Kiosk.App.ViewModels.Helpers;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using Gma.QrCodeNet.Encoding;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Devices;
using Garvifen.BusinessObjects.Payment;
using Garvifen.BusinessObjects.SystemEvent;
using System;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu
{
	/// <summary>
	/// View model for the settings page of the service menu; it holds no copy of the configuration,
	/// only reactive properties wired to the live section objects.
	/// </summary>
	public class ServiceMenuSettingsVM : ReactiveVM
	{
		private readonly ILogger<ServiceMenuMainVM> _logger;
		/// <summary>
		/// Sole owner of the configuration this screen edits; every section getter below reads
		/// through it, and Dispose asks it to persist the edits.
		/// </summary>
		private readonly SettingsManager _settingsManager;

		/// <summary>
		/// Re-read on every access rather than cached, so each section getter resolves against
		/// whatever Settings object the manager holds at that moment.
		/// </summary>
		public Settings Settings => _settingsManager.Settings;
		/// <summary>
		/// Section shortcuts used both as the target of BindTwoWay and inside the setter lambdas,
		/// so a write from the view lands on the section object current at write time.
		/// </summary>
		public NetworkSettings NetworkSettings => Settings.NetworkSettings;
		public PrintersSettings PrintersSettings => Settings.PrintersSettings;
		public UISettings UISettings => Settings.UISettings;
		public ValidatorSettings ValidatorSettings => Settings.ValidatorSettings;
		public SystemEventSettings SystemTaskSettings => Settings.SystemTaskSettings;
		public ImageCacheSettings ImageCacheSettings => Settings.ImageCacheSettings;
		public LoggerSettings LoggerSettings => Settings.LoggerSettings;
		public DeviceSettings DeviceSettings => Settings.DeviceSettings;
		public PaymentsSettings PaymentsSettings => Settings.PaymentsSettings;
		public StatisticsSettings StatisticsSettings => Settings.StatisticsSettings;
		public ServiceMenuSettings ServiceMenuSettings => Settings.ServiceMenuSettings;

		#region NetworkSettings
		/// <summary>
		/// Network section values; each is created in BindNetworkSettings and mirrors the field of
		/// the same name on NetworkSettings.
		/// </summary>
		public DotNetify.ReactiveProperty<bool> EnableModemReset { get; private set; }
		public DotNetify.ReactiveProperty<bool> UseSuspendRestartMethod { get; private set; }
		public DotNetify.ReactiveProperty<bool> UseHibernationRestart { get; private set; }
		public DotNetify.ReactiveProperty<bool> UseBiosRestart { get; private set; }
		public DotNetify.ReactiveProperty<int> HibernationRestartTimeout { get; private set; }
		public DotNetify.ReactiveProperty<int> BiosRestartTimeout { get; private set; }
		public DotNetify.ReactiveProperty<int> BiosRestartMinutesTimespan { get; private set; }
		public DotNetify.ReactiveProperty<string> KioskApiURL { get; private set; }
		/// <summary>
		/// Unlike the other network values this one carries a TimeSpan, so the view must send and
		/// receive that type.
		/// </summary>
		public DotNetify.ReactiveProperty<TimeSpan> ConnectionTimeout { get; private set; }
		public DotNetify.ReactiveProperty<int> RebootTimeout { get; private set; }
		public DotNetify.ReactiveProperty<int> RetryCount { get; private set; }
		public DotNetify.ReactiveProperty<int> ConnectionCheckFrequency { get; private set; }
		public DotNetify.ReactiveProperty<int> PriorityCheckFrequency { get; private set; }
		public DotNetify.ReactiveProperty<bool> UseModem { get; private set; }
		public DotNetify.ReactiveProperty<bool> EnableRouteUpdating { get; private set; }
		public DotNetify.ReactiveProperty<int> SendTimeout { get; private set; }
		public DotNetify.ReactiveProperty<int> BalanceCheckInterval { get; private set; }
		public DotNetify.ReactiveProperty<bool> NeedGetPhoneNumberFromOperator { get; private set; }
		public DotNetify.ReactiveProperty<int> ResetConnectionTimeout { get; private set; }
		#endregion

		#region PrintersSettings
		/// <summary>
		/// Printer section values, filled by BindPrintersSettings; two of them carry enum types
		/// from the printer and QR code libraries.
		/// </summary>
		public DotNetify.ReactiveProperty<bool> WorkWithoutPrinter { get; private set; }
		public DotNetify.ReactiveProperty<bool> UsePrinterManager { get; private set; }
		public DotNetify.ReactiveProperty<int> EncashCheckCount { get; private set; }
		public DotNetify.ReactiveProperty<EncashmentCheckType> EncashmentCheckType { get; private set; }
		public DotNetify.ReactiveProperty<ErrorCorrectionLevel> QrErrorCorrectionLevel { get; private set; }
		public DotNetify.ReactiveProperty<bool> ShowAddPrintersButtons { get; private set; }
		public DotNetify.ReactiveProperty<bool> PrintAsRasterImage { get; private set; }
		#endregion

		#region UISettings
		/// <summary>
		/// Screen and display section values, filled by BindUISettings; the two monitor positions
		/// carry the Position type.
		/// </summary>
		public DotNetify.ReactiveProperty<bool> AdvertisementPlayerEnabled { get; private set; }
		public DotNetify.ReactiveProperty<string> AdvertisementPlayerMonitor { get; private set; }
		public DotNetify.ReactiveProperty<bool> WideFormatMonitor { get; private set; }
		public DotNetify.ReactiveProperty<bool> FullScreenMode { get; private set; }
		public DotNetify.ReactiveProperty<bool> OnlyOneMonitor { get; private set; }
		public DotNetify.ReactiveProperty<bool> ShowMousePointer { get; private set; }
		public DotNetify.ReactiveProperty<Position> MainMonitorPosition { get; private set; }
		public DotNetify.ReactiveProperty<Position> SecondMonitorPosition { get; private set; }
		public DotNetify.ReactiveProperty<bool> UseSlimIfNotAccelerated { get; private set; }
		public DotNetify.ReactiveProperty<string> Skin { get; private set; }
		public DotNetify.ReactiveProperty<string> SettingAboveSkin { get; private set; }
		public DotNetify.ReactiveProperty<int> LightThemeFrom { get; private set; }
		public DotNetify.ReactiveProperty<int> LightThemeTo { get; private set; }
		public DotNetify.ReactiveProperty<bool> DisableAutoSkinSwitching { get; private set; }
		public DotNetify.ReactiveProperty<bool> Topmost { get; private set; }
		public DotNetify.ReactiveProperty<bool> ShowUIDs { get; private set; }
		public DotNetify.ReactiveProperty<string> Language { get; private set; }
		public DotNetify.ReactiveProperty<int> MaxServicesAmount { get; private set; }
		public DotNetify.ReactiveProperty<int> FreezeDuration { get; private set; }
		public DotNetify.ReactiveProperty<bool> NeedToFreezeServicesPage { get; private set; }
		public DotNetify.ReactiveProperty<bool> EnableShiftScreenContent { get; private set; }
		public DotNetify.ReactiveProperty<int> ShiftScreenContentSize { get; private set; }
		public DotNetify.ReactiveProperty<int> ShiftScreenContentInterval { get; private set; }
		public DotNetify.ReactiveProperty<bool> EnableHangMonitoring { get; private set; }
		public DotNetify.ReactiveProperty<int> HangMonitoringIntervalCheck { get; private set; }
		public DotNetify.ReactiveProperty<int> HangMonitoringIntervalWaitDefalutPage { get; private set; }
		public DotNetify.ReactiveProperty<int> HangMonitoringIntervalUiThreadWait { get; private set; }
		#endregion
		#region ValidatorSettings
		/// <summary>
		/// Bill validator section values, filled by BindValidatorSettings.
		/// </summary>
		public DotNetify.ReactiveProperty<string> SelectedValidator { get; private set; }
		public DotNetify.ReactiveProperty<bool> SecureMode { get; private set; }
		public DotNetify.ReactiveProperty<int> CasetteCapacity { get; private set; }
		public DotNetify.ReactiveProperty<bool> AllowWorkWithOutValidator { get; private set; }
		public DotNetify.ReactiveProperty<int> FlDelay { get; private set; }

		#endregion
		#region SystemTaskSettings
		/// <summary>
		/// Exposes the raw scheduled-event array as one value; the flat event properties further
		/// down are filled from that array, not from this binding.
		/// </summary>
		public DotNetify.ReactiveProperty<SystemTaskSetting[]> SettingsTasks { get; private set; }
		#endregion
		#region ImageCacheSettings

		/// <summary>
		/// Image cache section values, filled by BindImageCacheSettings.
		/// </summary>
		public DotNetify.ReactiveProperty<int> CheckInteval { get; private set; }
		public DotNetify.ReactiveProperty<int> InvalidateInterval { get; private set; }
		public DotNetify.ReactiveProperty<int> InvalidationLimit { get; private set; }
		public DotNetify.ReactiveProperty<bool> UseInvalidationInverval { get; private set; }
		public DotNetify.ReactiveProperty<bool> UseInvalidationLimit { get; private set; }
		#endregion
		#region LoggerSettings

		/// <summary>
		/// Logging section values, filled by BindLoggerSettings.
		/// </summary>
		public DotNetify.ReactiveProperty<int> CleanLogsEveryMonthPeriod { get; private set; }
		public DotNetify.ReactiveProperty<int> CleanDbLogsEveryMonthPeriod { get; private set; }
		public DotNetify.ReactiveProperty<bool> DbLoggerEnabled { get; private set; }
		public DotNetify.ReactiveProperty<int> DbLoggerBufferSize { get; private set; }
		#endregion
		#region DeviceSettings

		/// <summary>
		/// Device section values (dispenser, POS, card and barcode readers, coin acceptor), filled
		/// by BindDeviceSettings.
		/// </summary>
		public DotNetify.ReactiveProperty<string> DispenserPort { get; private set; }
		public DotNetify.ReactiveProperty<string> DispenserType { get; private set; }
		public DotNetify.ReactiveProperty<string> PosType { get; private set; }
		public DotNetify.ReactiveProperty<string> CardReaderUrl { get; private set; }
		public DotNetify.ReactiveProperty<string> BarcodeReaderPort { get; private set; }
		public DotNetify.ReactiveProperty<string> CardReaderType { get; private set; }
		public DotNetify.ReactiveProperty<bool> UseBarcodeScanner { get; private set; }
		public DotNetify.ReactiveProperty<bool> UseCoinAcceptor { get; private set; }
		public DotNetify.ReactiveProperty<bool> UseNfcReader { get; private set; }
		public DotNetify.ReactiveProperty<bool> UsePosTerminal { get; private set; }
		public DotNetify.ReactiveProperty<bool> EnablePosLogs { get; private set; }
		public DotNetify.ReactiveProperty<bool> EnableAutoSettlement { get; private set; }
		public DotNetify.ReactiveProperty<int> AutoSettlementPeriodMinutes { get; private set; }
		public DotNetify.ReactiveProperty<int> WaitOperationTimeoutSeconds { get; private set; }
		public DotNetify.ReactiveProperty<int> PosCommandDelayMilliseconds { get; private set; }
		#endregion
		#region PaymentsSettings

		/// <summary>
		/// These two have public setters, unlike the rest, so code outside the class can swap in a
		/// different property object.
		/// </summary>
		public DotNetify.ReactiveProperty<int> NotSendPaymentsLimit { get; set; }
		public DotNetify.ReactiveProperty<bool> NeedToSendUndeliveredPaymentsBeforeValidation { get; set; }
		public DotNetify.ReactiveProperty<int> PaymentSignKeySize { get; private set; }
		#endregion
		#region StatisticsSettings
		/// <summary>
		/// Statistics section values, filled by BindStatisticsSettings.
		/// </summary>
		public DotNetify.ReactiveProperty<bool> EnableServicesStatistic { get; private set; }
		public DotNetify.ReactiveProperty<int> ServicesStatisticSendInterval { get; private set; }
		#endregion
		#region ServiceMenuSettings
		/// <summary>
		/// Single value of the service-menu section, filled by BindServiceMenuSettings.
		/// </summary>
		public DotNetify.ReactiveProperty<bool> UsePopUpForConfirmExitFromServiceMenu { get; private set; }
		#endregion
		#region SystemTaskSettings
		/// <summary>
		/// Flat copies of the scheduled-event entries, one group per event type, with no direct
		/// binding to the settings. They are read from the task array by FillSystemEventSettings
		/// and written back only by SetSystemEventSettings on Dispose.
		/// </summary>
		public DotNetify.ReactiveProperty<int> SleepEventBeginTime { get; private set; }
		public DotNetify.ReactiveProperty<int> SleepEventEndTime { get; private set; }
		public DotNetify.ReactiveProperty<bool> SleepEventEnabled { get; private set; }
		public DotNetify.ReactiveProperty<int> ShutDownEventTime { get; private set; }
		public DotNetify.ReactiveProperty<int> ShutDownEventEndTime { get; private set; }
		public DotNetify.ReactiveProperty<bool> ShutDownEnabled { get; private set; }
		public DotNetify.ReactiveProperty<bool> ShutDownEventEnabled { get; private set; }
		public DotNetify.ReactiveProperty<int> HibernateEventBeginTime { get; private set; }
		public DotNetify.ReactiveProperty<int> HibernateEventEndTime { get; private set; }
		public DotNetify.ReactiveProperty<bool> HibernateEventEnabled { get; private set; }
		public DotNetify.ReactiveProperty<int> ScreenOffEventBeginTime { get; private set; }
		public DotNetify.ReactiveProperty<int> ScreenOffEventEndTime { get; private set; }
		public DotNetify.ReactiveProperty<bool> ScreenOffEventEnabled { get; private set; }
		public DotNetify.ReactiveProperty<int> LowMemoryEventPeriod { get; private set; }
		/// <summary>
		/// String because it round-trips through the Options text field of the low-memory entry, as
		/// does the reboot period below.
		/// </summary>
		public DotNetify.ReactiveProperty<string> LowMemoryEventLimit { get; private set; }
		public DotNetify.ReactiveProperty<bool> LowMemoryEventEnabled { get; private set; }
		public DotNetify.ReactiveProperty<int> RebootOnNoClickEventBeginTime { get; private set; }
		public DotNetify.ReactiveProperty<int> RebootOnNoClickEventEndTime { get; private set; }
		public DotNetify.ReactiveProperty<bool> RebootOnNoClickEventEnabled { get; private set; }
		public DotNetify.ReactiveProperty<string> RebootOnNoClickEventPeriod { get; private set; }
		#endregion
		/// <summary>
		/// Binding runs in the constructor, so the settings manager must already hold loaded
		/// Settings when the view model is created.
		/// </summary>
		public ServiceMenuSettingsVM(ILogger<ServiceMenuMainVM> logger, SettingsManager settingsManager)	{
			_logger = logger;
			_settingsManager = settingsManager;
			InitSettings();
		}
		/// <summary>
		/// Each Bind call assigns fresh property objects. Running this again replaces the ones the
		/// view already holds. The section calls do not depend on one another.
		/// </summary>
		public void InitSettings() {
			BindNetworkSettings();
			BindPrintersSettings();
			BindUISettings();
			BindValidatorSettings();
			BindSystemTaskSettings();
			BindImageCacheSettings();
			BindLoggerSettings();
			BindDeviceSettings();
			BindPaymentsSettings();
			BindStatisticsSettings();
			BindServiceMenuSettings();
			BindSystemEventSettings();
		}

		#region

		/// <summary>
		/// Every line follows one pattern: a selector that reads the current field, a lambda that
		/// writes an edited value back to the section, and Destroyed from ReactiveVM passed with
		/// them.
		/// </summary>
		private void BindNetworkSettings() {
			// The setter lambda writes back into the same section object the selector reads, so
			// the in-memory configuration is what Save later persists.
			EnableModemReset = NetworkSettings.BindTwoWay(x => x.EnableModemReset, v => NetworkSettings.EnableModemReset = v, Destroyed);
			UseSuspendRestartMethod = NetworkSettings.BindTwoWay(x => x.UseSuspendRestartMethod, v => NetworkSettings.UseSuspendRestartMethod = v, Destroyed);
			UseHibernationRestart = NetworkSettings.BindTwoWay(x => x.UseHibernationRestart, v => NetworkSettings.UseHibernationRestart = v, Destroyed);
			UseBiosRestart = NetworkSettings.BindTwoWay(x => x.UseBiosRestart, v => NetworkSettings.UseBiosRestart = v, Destroyed);
			HibernationRestartTimeout = NetworkSettings.BindTwoWay(x => x.HibernationRestartTimeout, v => NetworkSettings.HibernationRestartTimeout = v, Destroyed);
			BiosRestartTimeout = NetworkSettings.BindTwoWay(x => x.BiosRestartTimeout, v => NetworkSettings.BiosRestartTimeout = v, Destroyed);
			BiosRestartMinutesTimespan = NetworkSettings.BindTwoWay(x => x.BiosRestartMinutesTimespan, v => NetworkSettings.BiosRestartMinutesTimespan = v, Destroyed);
			KioskApiURL = NetworkSettings.BindTwoWay(x => x.KioskApiURL, v => NetworkSettings.KioskApiURL = v, Destroyed);
			ConnectionTimeout = NetworkSettings.BindTwoWay(x => x.ConnectionTimeout, v => NetworkSettings.ConnectionTimeout = v, Destroyed);
			RebootTimeout = NetworkSettings.BindTwoWay(x => x.RebootTimeout, v => NetworkSettings.RebootTimeout = v, Destroyed);
			RetryCount = NetworkSettings.BindTwoWay(x => x.RetryCount, v => NetworkSettings.RetryCount = v, Destroyed);
			ConnectionCheckFrequency = NetworkSettings.BindTwoWay(x => x.ConnectionCheckFrequency, v => NetworkSettings.ConnectionCheckFrequency = v, Destroyed);
			PriorityCheckFrequency = NetworkSettings.BindTwoWay(x => x.PriorityCheckFrequency, v => NetworkSettings.PriorityCheckFrequency = v, Destroyed);
			UseModem = NetworkSettings.BindTwoWay(x => x.UseModem, v => NetworkSettings.UseModem = v, Destroyed);
			EnableRouteUpdating = NetworkSettings.BindTwoWay(x => x.EnableRouteUpdating, v => NetworkSettings.EnableRouteUpdating = v, Destroyed);
			SendTimeout = NetworkSettings.BindTwoWay(x => x.SendTimeout, v => NetworkSettings.SendTimeout = v, Destroyed);
			BalanceCheckInterval = NetworkSettings.BindTwoWay(x => x.BalanceCheckInterval, v => NetworkSettings.BalanceCheckInterval = v, Destroyed);
			NeedGetPhoneNumberFromOperator = NetworkSettings.BindTwoWay(x => x.NeedGetPhoneNumberFromOperator, v => NetworkSettings.NeedGetPhoneNumberFromOperator = v, Destroyed);
			ResetConnectionTimeout = NetworkSettings.BindTwoWay(x => x.ResetConnectionTimeout, v => NetworkSettings.ResetConnectionTimeout = v, Destroyed);
		}

		/// <summary>
		/// Same pattern as the network section, over the printer fields; the enum-typed values
		/// carry the library enum values as they are.
		/// </summary>
		private void BindPrintersSettings() {
			WorkWithoutPrinter = PrintersSettings.BindTwoWay(x => x.WorkWithoutPrinter, v => PrintersSettings.WorkWithoutPrinter = v, Destroyed);
			UsePrinterManager = PrintersSettings.BindTwoWay(x => x.UsePrinterManager, v => PrintersSettings.UsePrinterManager = v, Destroyed);
			EncashCheckCount = PrintersSettings.BindTwoWay(x => x.EncashCheckCount, v => PrintersSettings.EncashCheckCount = v, Destroyed);
			EncashmentCheckType = PrintersSettings.BindTwoWay(x => x.EncashmentCheckType, v => PrintersSettings.EncashmentCheckType = v, Destroyed);
			QrErrorCorrectionLevel = PrintersSettings.BindTwoWay(x => x.QrErrorCorrectionLevel, v => PrintersSettings.QrErrorCorrectionLevel = v, Destroyed);
			ShowAddPrintersButtons = PrintersSettings.BindTwoWay(x => x.ShowAddPrintersButtons, v => PrintersSettings.ShowAddPrintersButtons = v, Destroyed);
			PrintAsRasterImage = PrintersSettings.BindTwoWay(x => x.PrintAsRasterImage, v => PrintersSettings.PrintAsRasterImage = v, Destroyed);
		}

		/// <summary>
		/// Same pattern over the display fields, including the light-theme range, skin choice and
		/// hang-monitoring intervals.
		/// </summary>
		private void BindUISettings() {
			AdvertisementPlayerEnabled = UISettings.BindTwoWay(x => x.AdvertisementPlayerEnabled, v => UISettings.AdvertisementPlayerEnabled = v, Destroyed);
			AdvertisementPlayerMonitor = UISettings.BindTwoWay(x => x.AdvertisementPlayerMonitor, v => UISettings.AdvertisementPlayerMonitor = v, Destroyed);
			WideFormatMonitor = UISettings.BindTwoWay(x => x.WideFormatMonitor, v => UISettings.WideFormatMonitor = v, Destroyed);
			FullScreenMode = UISettings.BindTwoWay(x => x.FullScreenMode, v => UISettings.FullScreenMode = v, Destroyed);
			OnlyOneMonitor = UISettings.BindTwoWay(x => x.OnlyOneMonitor, v => UISettings.OnlyOneMonitor = v, Destroyed);
			ShowMousePointer = UISettings.BindTwoWay(x => x.ShowMousePointer, v => UISettings.ShowMousePointer = v, Destroyed);
			MainMonitorPosition = UISettings.BindTwoWay(x => x.MainMonitorPosition, v => UISettings.MainMonitorPosition = v, Destroyed);
			SecondMonitorPosition = UISettings.BindTwoWay(x => x.SecondMonitorPosition, v => UISettings.SecondMonitorPosition = v, Destroyed);
			UseSlimIfNotAccelerated = UISettings.BindTwoWay(x => x.UseSlimIfNotAccelerated, v => UISettings.UseSlimIfNotAccelerated = v, Destroyed);
			Skin = UISettings.BindTwoWay(x => x.Skin, v => UISettings.Skin = v, Destroyed);
			SettingAboveSkin = UISettings.BindTwoWay(x => x.SettingAboveSkin, v => UISettings.SettingAboveSkin = v, Destroyed);
			LightThemeFrom = UISettings.BindTwoWay(x => x.LightThemeFrom, v => UISettings.LightThemeFrom = v, Destroyed);
			LightThemeTo = UISettings.BindTwoWay(x => x.LightThemeTo, v => UISettings.LightThemeTo = v, Destroyed);
			DisableAutoSkinSwitching = UISettings.BindTwoWay(x => x.DisableAutoSkinSwitching, v => UISettings.DisableAutoSkinSwitching = v, Destroyed);
			Topmost = UISettings.BindTwoWay(x => x.Topmost, v => UISettings.Topmost = v, Destroyed);
			ShowUIDs = UISettings.BindTwoWay(x => x.ShowUIDs, v => UISettings.ShowUIDs = v, Destroyed);
			Language = UISettings.BindTwoWay(x => x.Language, v => UISettings.Language = v, Destroyed);
			MaxServicesAmount = UISettings.BindTwoWay(x => x.MaxServicesAmount, v => UISettings.MaxServicesAmount = v, Destroyed);
			FreezeDuration = UISettings.BindTwoWay(x => x.FreezeDuration, v => UISettings.FreezeDuration = v, Destroyed);
			NeedToFreezeServicesPage = UISettings.BindTwoWay(x => x.NeedToFreezeServicesPage, v => UISettings.NeedToFreezeServicesPage = v, Destroyed);
			EnableShiftScreenContent = UISettings.BindTwoWay(x => x.EnableShiftScreenContent, v => UISettings.EnableShiftScreenContent = v, Destroyed);
			ShiftScreenContentSize = UISettings.BindTwoWay(x => x.ShiftScreenContentSize, v => UISettings.ShiftScreenContentSize = v, Destroyed);
			ShiftScreenContentInterval = UISettings.BindTwoWay(x => x.ShiftScreenContentInterval, v => UISettings.ShiftScreenContentInterval = v, Destroyed);
			EnableHangMonitoring = UISettings.BindTwoWay(x => x.EnableHangMonitoring, v => UISettings.EnableHangMonitoring = v, Destroyed);
			HangMonitoringIntervalCheck = UISettings.BindTwoWay(x => x.HangMonitoringIntervalCheck, v => UISettings.HangMonitoringIntervalCheck = v, Destroyed);
			HangMonitoringIntervalWaitDefalutPage = UISettings.BindTwoWay(x => x.HangMonitoringIntervalWaitDefalutPage, v => UISettings.HangMonitoringIntervalWaitDefalutPage = v, Destroyed);
			HangMonitoringIntervalUiThreadWait = UISettings.BindTwoWay(x => x.HangMonitoringIntervalUiThreadWait, v => UISettings.HangMonitoringIntervalUiThreadWait = v, Destroyed);
		}

		/// <summary>
		/// Same pattern over the bill validator fields.
		/// </summary>
		private void BindValidatorSettings() {
			SelectedValidator = ValidatorSettings.BindTwoWay(x => x.SelectedValidator, v => ValidatorSettings.SelectedValidator = v, Destroyed);
			SecureMode = ValidatorSettings.BindTwoWay(x => x.SecureMode, v => ValidatorSettings.SecureMode = v, Destroyed);
			CasetteCapacity = ValidatorSettings.BindTwoWay(x => x.CasetteCapacity, v => ValidatorSettings.CasetteCapacity = v, Destroyed);
			AllowWorkWithOutValidator = ValidatorSettings.BindTwoWay(x => x.AllowWorkWithOutValidator, v => ValidatorSettings.AllowWorkWithOutValidator = v, Destroyed);
			FlDelay = ValidatorSettings.BindTwoWay(x => x.FlDelay, v => ValidatorSettings.FlDelay = v, Destroyed);
		}

		/// <summary>
		/// Binds the whole event array as one value. Dispose overwrites this array wholesale with
		/// six rebuilt entries, so anything written through SettingsTasks does not survive closing
		/// the screen.
		/// </summary>
		private void BindSystemTaskSettings() {
			SettingsTasks = SystemTaskSettings.BindTwoWay(x => x.Settings, v => SystemTaskSettings.Settings = v, Destroyed);
		}

		/// <summary>
		/// Same pattern over the image cache fields; the property names keep the section's own
		/// spelling so the selectors match.
		/// </summary>
		private void BindImageCacheSettings() {
			CheckInteval = ImageCacheSettings.BindTwoWay(x => x.CheckInteval, v => ImageCacheSettings.CheckInteval = v, Destroyed);
			InvalidateInterval = ImageCacheSettings.BindTwoWay(x => x.InvalidateInterval, v => ImageCacheSettings.InvalidateInterval = v, Destroyed);
			InvalidationLimit = ImageCacheSettings.BindTwoWay(x => x.InvalidationLimit, v => ImageCacheSettings.InvalidationLimit = v, Destroyed);
			UseInvalidationInverval = ImageCacheSettings.BindTwoWay(x => x.UseInvalidationInverval, v => ImageCacheSettings.UseInvalidationInverval = v, Destroyed);
			UseInvalidationLimit = ImageCacheSettings.BindTwoWay(x => x.UseInvalidationLimit, v => ImageCacheSettings.UseInvalidationLimit = v, Destroyed);
		}

		/// <summary>
		/// Same pattern over the logging fields.
		/// </summary>
		private void BindLoggerSettings() {
			CleanLogsEveryMonthPeriod = LoggerSettings.BindTwoWay(x => x.CleanLogsEveryMonthPeriod, v => LoggerSettings.CleanLogsEveryMonthPeriod = v, Destroyed);
			CleanDbLogsEveryMonthPeriod = LoggerSettings.BindTwoWay(x => x.CleanDbLogsEveryMonthPeriod, v => LoggerSettings.CleanDbLogsEveryMonthPeriod = v, Destroyed);
			DbLoggerEnabled = LoggerSettings.BindTwoWay(x => x.DbLoggerEnabled, v => LoggerSettings.DbLoggerEnabled = v, Destroyed);
			DbLoggerBufferSize = LoggerSettings.BindTwoWay(x => x.DbLoggerBufferSize, v => LoggerSettings.DbLoggerBufferSize = v, Destroyed);
		}

		/// <summary>
		/// Same pattern over the device fields; ports, types and URL are plain strings passed
		/// through as they are.
		/// </summary>
		private void BindDeviceSettings()
		{
			DispenserPort = DeviceSettings.BindTwoWay(x => x.DispenserPort, v => DeviceSettings.DispenserPort = v, Destroyed);
			DispenserType = DeviceSettings.BindTwoWay(x => x.DispenserType, v => DeviceSettings.DispenserType = v, Destroyed);
			PosType = DeviceSettings.BindTwoWay(x => x.PosType, v => DeviceSettings.PosType = v, Destroyed);
			CardReaderUrl = DeviceSettings.BindTwoWay(x => x.CardReaderUrl, v => DeviceSettings.CardReaderUrl = v, Destroyed);
			BarcodeReaderPort = DeviceSettings.BindTwoWay(x => x.BarcodeReaderPort, v => DeviceSettings.BarcodeReaderPort = v, Destroyed);
			CardReaderType = DeviceSettings.BindTwoWay(x => x.CardReaderType, v => DeviceSettings.CardReaderType = v, Destroyed);
			UseBarcodeScanner = DeviceSettings.BindTwoWay(x => x.UseBarcodeScanner, v => DeviceSettings.UseBarcodeScanner = v, Destroyed);
			UseCoinAcceptor = DeviceSettings.BindTwoWay(x => x.UseCoinAcceptor, v => DeviceSettings.UseCoinAcceptor = v, Destroyed);
			UseNfcReader = DeviceSettings.BindTwoWay(x => x.UseNfcReader, v => DeviceSettings.UseNfcReader = v, Destroyed);
			UsePosTerminal = DeviceSettings.BindTwoWay(x => x.UsePosTerminal, v => DeviceSettings.UsePosTerminal = v, Destroyed);
			EnablePosLogs = DeviceSettings.BindTwoWay(x => x.EnablePosLogs, v => DeviceSettings.EnablePosLogs = v, Destroyed);
			EnableAutoSettlement = DeviceSettings.BindTwoWay(x => x.EnableAutoSettlement, v => DeviceSettings.EnableAutoSettlement = v, Destroyed);
			AutoSettlementPeriodMinutes = DeviceSettings.BindTwoWay(x => x.AutoSettlementPeriodMinutes, v => DeviceSettings.AutoSettlementPeriodMinutes = v, Destroyed);
			WaitOperationTimeoutSeconds = DeviceSettings.BindTwoWay(x => x.WaitOperationTimeoutSeconds, v => DeviceSettings.WaitOperationTimeoutSeconds = v, Destroyed);
			PosCommandDelayMilliseconds = DeviceSettings.BindTwoWay(x => x.PosCommandDelayMilliseconds, v => DeviceSettings.PosCommandDelayMilliseconds = v, Destroyed);
		}

		/// <summary>
		/// The first value here is bound to a field on the root Settings object, while the other
		/// two are bound on PaymentsSettings.
		/// </summary>
		private void BindPaymentsSettings()
		{
			// Selector and setter both target Settings, so this value is stored on the root object
			// and not inside the payments section.
			NotSendPaymentsLimit = Settings.BindTwoWay(x => x.NotSendPaymentsLimit, v => Settings.NotSendPaymentsLimit = v, Destroyed);
			NeedToSendUndeliveredPaymentsBeforeValidation = PaymentsSettings.BindTwoWay(x => x.NeedToSendUndeliveredPaymentsBeforeValidation, v => PaymentsSettings.NeedToSendUndeliveredPaymentsBeforeValidation = v, Destroyed);
			PaymentSignKeySize = PaymentsSettings.BindTwoWay(x => x.PaymentSignKeySize, v => PaymentsSettings.PaymentSignKeySize = v, Destroyed);
		}

		/// <summary>
		/// Same pattern over the two statistics fields.
		/// </summary>
		private void BindStatisticsSettings()
		{
			EnableServicesStatistic = StatisticsSettings.BindTwoWay(x => x.EnableServicesStatistic, v => StatisticsSettings.EnableServicesStatistic = v, Destroyed);
			ServicesStatisticSendInterval = StatisticsSettings.BindTwoWay(x => x.ServicesStatisticSendInterval, v => StatisticsSettings.ServicesStatisticSendInterval = v, Destroyed);
		}

		/// <summary>
		/// Same pattern over the one service-menu field.
		/// </summary>
		private void BindServiceMenuSettings()
		{
			UsePopUpForConfirmExitFromServiceMenu = ServiceMenuSettings.BindTwoWay(x => x.UsePopUpForConfirmExitFromServiceMenu, v => ServiceMenuSettings.UsePopUpForConfirmExitFromServiceMenu = v, Destroyed);
		}

		/// <summary>
		/// The event properties start out empty so that every one exists even when the task array
		/// has no entry of its type. The fill step then overwrites those that have a matching
		/// entry.
		/// </summary>
		private void BindSystemEventSettings()
		{
			// Default-constructed properties hold the type's default value (0, false or null)
			// until FillSystemEventSettings replaces them.
			SleepEventBeginTime = new();
			SleepEventEndTime = new();
			SleepEventEnabled = new();

			ShutDownEventTime = new();
			ShutDownEventEndTime = new();
			ShutDownEnabled = new();
			ShutDownEventEnabled = new();

			HibernateEventBeginTime = new();
			HibernateEventEndTime = new();
			HibernateEventEnabled = new();

			ScreenOffEventBeginTime = new();
			ScreenOffEventEndTime = new();
			ScreenOffEventEnabled = new();

			LowMemoryEventPeriod = new();
			LowMemoryEventEnabled = new();
			LowMemoryEventLimit = new();

			RebootOnNoClickEventBeginTime = new();
			RebootOnNoClickEventEndTime = new();
			RebootOnNoClickEventEnabled = new();
			RebootOnNoClickEventPeriod = new();

			// Must run after every property above has been created, since event types missing from
			// the array leave their property at that default.
			FillSystemEventSettings();
		}

		//Fill properites and set RP to SD object on save
		private void FillSystemEventSettings()
		{
			// When the array is null, nothing is copied and every event property keeps its
			// default; Dispose will still build a full six-entry list from those defaults.
			var items = Settings.SystemTaskSettings.Settings;
			if(items != null)
			{
				foreach (var item in items)
				{
					// Entries are matched only by EventType; types not listed here are skipped,
					// and a later duplicate of a type overwrites the values copied from an earlier
					// one.
					switch (item.EventType)
					{
						case SystemEventType.Sleep:
							{
								// Assigning a plain value to a reactive property goes through
								// ReactiveProperty's implicit conversion. The cast narrows the
								// stored time to int; for example, BeginTime 22 and EndTime 6 give
								// SleepEventBeginTime 22 and SleepEventEndTime 6.
								SleepEventBeginTime = (int)item.BeginTime;
								SleepEventEndTime = (int)item.EndTime;
								SleepEventEnabled = item.IsEnabled;
								break;
							}
						// Shutdown is the only event that also copies
						// ExecutedInSpecifiedTimeInterval, which controls its start type when the
						// entry is rebuilt.
						case SystemEventType.Shutdown:
							{
								ShutDownEventTime = (int)item.BeginTime;
								ShutDownEventEndTime = (int)item.EndTime;
								// ShutDownEnabled mirrors ExecutedInSpecifiedTimeInterval, while
								// ShutDownEventEnabled mirrors IsEnabled; the two are separate
								// flags.
								ShutDownEnabled = item.ExecutedInSpecifiedTimeInterval;
								ShutDownEventEnabled = item.IsEnabled;
								break;
							}
						case SystemEventType.Hibernate:
							{
								HibernateEventBeginTime = (int)item.BeginTime;
								HibernateEventEndTime = (int)item.EndTime;
								HibernateEventEnabled = item.IsEnabled;
								break;
							}
						case SystemEventType.ScreenOff:
							{
								ScreenOffEventBeginTime = (int)item.BeginTime;
								ScreenOffEventEndTime = (int)item.EndTime;
								ScreenOffEventEnabled = item.IsEnabled;
								break;
							}
						// The low-memory entry keeps its period in BeginTime and its limit as text
						// in Options; its EndTime is not read.
						case SystemEventType.LowMemory:
							{
								LowMemoryEventPeriod = (int)item.BeginTime;
								LowMemoryEventEnabled = item.IsEnabled;
								LowMemoryEventLimit = item.Options;
								break;
							}
						// The reboot entry uses both times plus Options, which is stored as the
						// period string.
						case SystemEventType.Reboot:
							{
								RebootOnNoClickEventBeginTime = (int)item.BeginTime;
								RebootOnNoClickEventEnabled = item.IsEnabled;
								RebootOnNoClickEventEndTime = (int)item.EndTime;
								RebootOnNoClickEventPeriod = item.Options;
								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Builds a complete replacement for the task array from the flat properties, reading each
		/// property's current value through its implicit conversion. The result always has exactly
		/// six entries.
		/// </summary>
		private void SetSystemEventSettings() 
		{
			// The start type depends on ShutDownEnabled. With it true and ShutDownEventTime 30,
			// the entry gets EventStartType Period, BeginTime 30 and
			// ExecutedInSpecifiedTimeInterval true; with it false, the type is TimeWindow.
			var shutDownEvent = new SystemTaskSetting
			{
				EventStartType = ShutDownEnabled 
					? SystemEventStartType.Period //relative to current time
					: SystemEventStartType.TimeWindow,
				EventType = SystemEventType.Shutdown,
				BeginTime = ShutDownEventTime,
				EndTime = ShutDownEventEndTime,
				IsEnabled = ShutDownEventEnabled,
				ExecutedInSpecifiedTimeInterval = ShutDownEnabled,
			};


			// Sleep, hibernate, screen-off and reboot entries set no EventStartType, so they carry
			// that enum's default value.
			var sleepEvent = new SystemTaskSetting
			{
				EventType = SystemEventType.Sleep,
				BeginTime = SleepEventBeginTime,
				EndTime = SleepEventEndTime,
				IsEnabled = SleepEventEnabled,
			};

			var hibernateEvent = new SystemTaskSetting
			{
				EventType = SystemEventType.Hibernate,
				BeginTime = HibernateEventBeginTime,
				EndTime = HibernateEventEndTime,
				IsEnabled = HibernateEventEnabled,
			};

			// Only the low-memory entry sets the Interval start type. It writes no EndTime,
			// matching the fill step, which never reads one.
			var lowMemoryEvent = new SystemTaskSetting
			{
				EventType = SystemEventType.LowMemory,
				EventStartType = SystemEventStartType.Interval,
				BeginTime = LowMemoryEventPeriod,
				Options = LowMemoryEventLimit,
				IsEnabled = LowMemoryEventEnabled,
			};

			var screenOffEvent = new SystemTaskSetting
			{
				EventType = SystemEventType.ScreenOff,
				BeginTime = ScreenOffEventBeginTime,
				EndTime = ScreenOffEventEndTime,
				IsEnabled = ScreenOffEventEnabled,
			};

			// Reboot keeps its period string in Options, the same field FillSystemEventSettings
			// read it from.
			var rebootOnNoClickEvent = new SystemTaskSetting
			{
				EventType = SystemEventType.Reboot,
				BeginTime = RebootOnNoClickEventBeginTime,
				EndTime = RebootOnNoClickEventEndTime,
				Options = RebootOnNoClickEventPeriod,
				IsEnabled = RebootOnNoClickEventEnabled,
			};

			// Replaces the whole array in a fixed order. Entries of any other event type loaded at
			// start are dropped, and a duplicate type becomes one entry.
			Settings.SystemTaskSettings.Settings = new SystemTaskSetting[] { shutDownEvent, sleepEvent, hibernateEvent, lowMemoryEvent, screenOffEvent, rebootOnNoClickEvent };
		}
		#endregion
		/// <summary>
		/// Order matters here: the event list has to be rebuilt before saving, and the base cleanup
		/// runs last.
		/// </summary>
		public override void Dispose() {
			// Without this step the flat event edits would never reach Settings, because those
			// properties have no binding back to the array.
			SetSystemEventSettings();
			// Persists the edited in-memory configuration; the null-conditional skips saving when
			// no manager is held.
			_settingsManager?.Save();
			// Runs ReactiveVM's own teardown only after the configuration has been written.
			base.Dispose();
		}
	}
}
