/*
 * Numbers every event the kiosk can report, grouped by hundreds per subsystem: validator 100s,
 * printer 200s, modem 300s, player 400s, web address 500s, security 600s, software 700s, database
 * 800s, hardware checks 900s, generic devices 1000s and card reading 1100s. From 1200 up come
 * language, settings migration, displays, skins, service images, certificates and terminal state.
 * Every value is written out, so the order of declaration never changes a number.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum EventCode
{
    /// <summary>
    /// The validator block runs from 100 to 123 without gaps. OnOverPayout (121) has no Validator
    /// prefix but sits in this range.
    /// </summary>
    ValidatorOnline = 100,
    ValidatorNotFound = 101,
    ValidatorCassetteRemoved = 102,
    ValidatorBillJammedInValidator = 103,
    ValidatorBillJammedInCassette = 104,
    ValidatorCassetteFull = 105,
    ValidatorPowerUp = 106,
    ValidatorBusy = 107,
    ValidatorFailure = 108,
    ValidatorSoftwareError = 109,
    ValidatorNonRespond = 110,
    ValidatorSecureModeOn = 111,
    ValidatorSecureModeOff = 112,
    ValidatorOnCheated = 113,
    ValidatorEscrow = 114,
    ValidatorOnBillStacked = 115,
    ValidatorOnReturned = 116,
    ValidatorOnBillMoveToStackerFromPayoutDuringEmptyCass = 117,
    ValidatorOnBillMovedToStackerDuringCommand = 118,
    ValidatorOnHopperJammed = 119,
    ValidatorOnErrorDuringPayout = 120,
    OnOverPayout = 121,
    ValidatorBlocked = 122,
    ValidatorUnlocked = 123,

    
    PrinterOnline = 200,
    PrinterNotFound = 201,
    PrinterPaperNearEnd = 202,
    PrinterPaperOut = 203,
    PrinterCoverOpen = 204,
    PrinterCutterError = 205,
    PrinterPresenterError = 206,
    PrinterUnrecoverableError = 207,
    PrinterAutoRecoveryError = 208,
    PrinterSoftwareError = 209,
    PrinterStatusUnknown = 210,
    PrinterPrintedCheck = 211,
    

    ModemSignalQuality = 300,
    /// <summary>
    /// 302 follows 300 directly, and no member uses 301.
    /// </summary>
    ModemInterfaceChanged = 302,


    PlayerEnabled = 400,
    PlayerDisabled = 401,
    PlayerMissingFiles = 402,
    PlayerSecondScreenNotFound = 403,
    AdvertisementShown = 404,

    WebUrlAddressOnline = 500,
    WebUrlAddressOffline = 501,

    /// <summary>
    /// Security codes 600 to 608 cover the states of the alarm device and its separate alarms.
    /// </summary>
    SecurityOn = 600,
    SecurityDeviceNotfound = 601,
    SecurityOff = 602,
    SecurityDoorOpen = 603,
    SecurityDoorHacked = 604,
    SecuritySabotage = 605,
    SecurityTempAlarm = 606,
    SecurityFloodAlarm = 607,
    SecurityHangAlarm = 608,

    /// <summary>
    /// The software block starts at 709, so 700 to 708 are unused. It also holds
    /// CasetteCapacityChanged at 716.
    /// </summary>
    SoftwareAuthorization = 709,
    SoftwareCertificate = 710,
    SoftwareException = 711,
    SoftwareNoFreeSpace = 712,
    SoftwareAuthorizationFailure = 713,
    SoftwareAuthorizationBlocked = 714,
    SoftwareAuthorizationUnlocked = 715,
    CasetteCapacityChanged = 716,
    SoftwareHasFreeSpace = 717,
    SoftwareServiceCardRegistered = 718,


    DataBaseError = 800,
    DataBaseIsInitialized = 801,
    DataBaseCracking = 802,
    DataBaseSetPassword = 803,
    DataBaseChangePassword = 804,
    DataBaseCreated = 805,

    /// <summary>
    /// The 900s combine a test result with records of equipment replacement and inspection.
    /// </summary>
    HardwareTestSuccessful = 900,
    ReplacementOfEquipment = 901,
    TechnicalInspection = 902,

    /// <summary>
    /// DeviceSerialChanged is 1006 but is declared before 1004 and 1005. Enum.GetValues still lists
    /// them in numeric order.
    /// </summary>
    DeviceOnline = 1000,
    DeviceNotFound = 1001,
    DeviceNotAvailable = 1002,
    DeviceConnectionInterfaceChanged = 1003,
    DeviceSerialChanged = 1006,
    PosSettlementPerformed = 1004,
    PosSettlementFailed = 1005,
    DevicePingOk = 1007,
    DevicePingFailed = 1008,

    /// <summary>
    /// 1100 itself is unused, and card events start at 1101.
    /// </summary>
    NFCReadedCard = 1101,
    UnknownVirtualTokenBin = 1102,
    

    ///<summary>Клиент изменил язык в киоске</summary>
    LanguageChanged = 1200,

    ///<summary>Ошибка во время изменения версии Settings БД</summary>
    SettingsMigrationFailed = 1300,

    ///<summary>Брак экрана</summary>
    DisplayNotFound = 1400,
    ///<summary>Ведомый экран найден</summary>
    DisplayFound = 1401,
    ///<summary>Ведомый экран отключен</summary>
    DisplayDisconnected = 1402,
    ///<summary>Ведомый экран подключили</summary>
    DisplayConnected = 1403,
    ///<summary>Изменилось количество эктанов</summary>
    DisplayCount = 1404,

    /// <summary>
    /// 1500	Изменился скин киоска
    /// </summary>
    SkinChanged = 1500,

    /// <summary>
    /// Не получилось подгрузить фон, т.к. файл по связанному с фоном пути не существует
    /// </summary>
    ServiceImageNotLoaded = 1600,

    /// <summary>
    /// Файлы по связанным с сервисом путям не найдены
    /// </summary>
    ServiceImagesFilesNotFound = 1601,

    /// <summary>
    /// Не получилось подгрузить фон кнопки по связанному с фоном кнопки пути
    /// </summary>
    ServiceButtonImageNotLoaded = 1602,

    /// <summary>
    /// Файлы по связанным с кнопкой сервиса путям не найдены
    /// </summary>
    ServiceButtonImageFilesNotFound = 1603,

    /// <summary>
    /// Сервис переопределения активного платежа не найден
    /// </summary>
    OverrideServiceNotFound = 1604,

    ///<summary>Сертификат ПЧ найден</summary>
    PaymentSignFound = 1700,
    ///<summary>Сертификат ПЧ не найден</summary>
    PaymentSignNotFound = 1701,

    /// <summary>
    /// 1800 and 1801 form a pair: the UI thread stopped responding, and then it responds again.
    /// </summary>
    UiTheradIsNotRespoding = 1800,
    UiThreadIsResponsive = 1801,

    TerminalNotOnServicesPage = 1802,

    /// <summary>
    /// Была произведена перезагрузка терминала потому что в настройках указано возвращаться на главную страницу 
    /// после определенного времени бездействия ИЛИ клиент закрыл вкладку сервиса
    /// </summary>
    TerminalOnDefaultPage = 1803,

    /// <summary>
    /// 1804 and 1805 separate a restart of the kiosk software from a restart of the operating
    /// system.
    /// </summary>
    TerminalRestartSoftware = 1804,

    TerminalRestartOS = 1805,

    // Added for the names the callers use that stand for no existing member.
    ClosedCover = 212,
    EventPrinterLowVoltage = 213,
    ValidatorLockedFail = 124,
    ValidatorUnlockFail = 125,
    ValidatorPowerFailed = 126,
    PlayListLoaded = 405,
    EventSystemModuleStartReceiveIsMakeDevicesNotReady = 719,
    ClientCertificateWasCreated = 720,
    CertificateSuccessfullyReregistered = 721,
    NewCertificateRegenerate = 722,
    CertificateRegistrationInSM = 723,
    OperationWasCanceled = 724,
    UserActionMaintenance = 725,
    ExternalProcessingEvent = 726,
    SystemTaskLowMemoryReason = 727,
    INFO_RETURN_TO_WORK = 728,
    DbDecryptionError = 806,
    UnabletoCreateTablesForInkasatorAccessToDb = 807,
    HardwareInfo = 903,
    DeviceError = 1009,
    DeviceErrorOccurred = 1010,
    NewConnection = 1011,
    NewConnectionFail = 1012,
    NewPort = 1013,
    NewSerial = 1014,
    NfcDisabled = 1103,
    VendotekReaderStateChange = 1104,
    VendotekReceiptWasNotPrinted = 1105,
    LanguageChangedToRu = 1201,

    // Other names the callers use for the members above.
    EventValidatorNotFound = ValidatorNotFound,
    EventValidatorCassetteRemoved = ValidatorCassetteRemoved,
    JamInValidator = ValidatorBillJammedInValidator,
    JamInCassette = ValidatorBillJammedInCassette,
    EventValidatorCassetteFull = ValidatorCassetteFull,
    EventValidatorPowerUp = ValidatorPowerUp,
    EventValidatorBusy = ValidatorBusy,
    EventValidatorError = ValidatorFailure,
    EventValidatorErrorDefined = ValidatorSoftwareError,
    EventValidatorBillEscrowed = ValidatorEscrow,
    EventValidatorBillStacked = ValidatorOnBillStacked,
    EventValidatorBillRejected = ValidatorOnReturned,
    EventPrinterNormalState = PrinterOnline,
    EventPrinterNotFound = PrinterNotFound,
    EventPrinterPaperQuit = PrinterPaperOut,
    OpenedCover = PrinterCoverOpen,
    EventPrinterCuttingError = PrinterCutterError,
    PrinterFatalError = PrinterUnrecoverableError,
    EventPrinterDriverException = PrinterSoftwareError,
    PrinterCheck = PrinterPrintedCheck,
    ActiveNetworkInterface = ModemInterfaceChanged,
    AdPlayed = AdvertisementShown,
    MediaFilesNotFound = PlayerMissingFiles,
    TerminalAccessDenied = SoftwareAuthorizationFailure,
    TerminalLockerCreated = SoftwareAuthorizationBlocked,
    TerminalUnlockerCreated = SoftwareAuthorizationUnlocked,
    ServiceCardRegisteredLocally = SoftwareServiceCardRegistered,
    ERROR_OUT_OF_SPACE = SoftwareNoFreeSpace,
    MenuEventChangeDefaultCassetteCapacity = CasetteCapacityChanged,
    DbCorrupted = DataBaseCracking,
    DbStarted = DataBaseIsInitialized,
    DbPasswordSet = DataBaseSetPassword,
    DbCreated = DataBaseCreated,
    Connect = DeviceOnline,
    DeviceOk = DeviceOnline,
    DeviceOpenSuccessful = DeviceOnline,
    Disconnect = DeviceNotAvailable,
    OfflineDevice = DeviceNotAvailable,
    DeviceOpenError = DeviceNotAvailable,
    AddressChanged = DeviceConnectionInterfaceChanged,
    EventSystemValidatorPortChanged = DeviceConnectionInterfaceChanged,
    SystemValidatorSerialChanged = DeviceSerialChanged,
    DeviceChanged = DeviceSerialChanged,
    SettlementOk = PosSettlementPerformed,
    SettlementBad = PosSettlementFailed,
    PaymentsSignCertificateOk = PaymentSignFound,
    PaymentsSignCertificateNotFound = PaymentSignNotFound,
    SettingsLoadError = SettingsMigrationFailed,
    HealthSystemRestart = TerminalRestartSoftware,
    HealthSystemRebootOs = TerminalRestartOS
}
