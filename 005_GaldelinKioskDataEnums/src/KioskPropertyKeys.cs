/*
 * Names the kiosk settings by integer key. The keys run from 0 to 145, and each number is written
 * out and used exactly once, so a new key takes 146 and no existing key moves. Keys are grouped
 * loosely by feature rather than by number, and related keys often sit side by side.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum KioskPropertyKeys
{
    /// <summary>
    /// Zero is AgreementText, so an unset KioskPropertyKeys field reads as this key rather than as
    /// no key.
    /// </summary>
    AgreementText = 0,
    AgreementTextWithHyperlink = 1,
    AllowedDomain = 2,
    CasetteCapacity = 3,
    CheckKioskAddress = 4,
    CheckHeader = 5,
    CheckFooter = 6,
    DealerType = 7,
    KioskID = 8,
    HeaderPaySystemsTabled = 9,
    HeaderPhoneOperatorCodes = 10,
    HeaderPhoneNumber = 11,
    OkpoCode = 12,
    PingFrequency = 13,
    RestartFrequency = 14,
    ServicePassword = 15,
    WebUrlAddress = 16,
    WebQueueCharity = 17,
    WorkWithOutCassette = 18,
    HeaderLicense = 19,
    MaxPrintedCheckAmount = 20,
    RestartOccursAt = 21,
    PersonalAreaEnabled = 22,
    AdvertisementEnabled = 23,
    AccountNumber = 24,
    CashSymbol = 25,
    LastOnline = 26,
    PosPaymentMethodId = 27,
    /// <summary>
    /// Keys 28, 29, 47 and 70 decide whether a device change or an empty serial blocks the kiosk.
    /// </summary>
    BlockKioskOnCashValidatorChange = 28,
    BlockKioskIfCashValidatorSerialIsEmpty = 29,
    DevicePoolingInverval = 30,
    OtpPaymentMethodButtonEnabled = 31,
    City24QrPaymentMethodButtonEnabled = 32,
    MonobankQrPaymentMethodButtonEnabled = 33,
    ProzoraNetworkQrPaymentMethodButtonEnabled = 34,
    PollOfPosEnabled = 35,
    HideNewServicesOnMainPage = 36,
    Skin = 37,
    SettingAboveSkin = 38,
    ShouldDisplayMinOrFixedCommission = 39,
    DefaultLanguage = 40,
    PaymentSummaryPageSmsButtonEnabled = 41,
    DisabledLanguages = 42,
    /// <summary>
    /// Keys 43 to 46 form one group: two switches, plus the bounds NewYearSkinFrom and
    /// NewYearSkinTo.
    /// </summary>
    EnableNewYearSkin = 43,
    DisableNewYearSkin = 44,
    NewYearSkinFrom = 45,
    NewYearSkinTo = 46,
    DoNotBlockKioskOnPosChange = 47,
    CommissionForFixedPriceFromTotalCashSumDisabled = 48,
    VirtualTokensBinsList = 49,
    SendCardExpirationDateReceivedViaNfcReader = 50,
    SendTokenRequestor = 51,
    SMSCodesResendsAmount = 52,
    SMSSendingTimeout = 53,
    /// <summary>
    /// Keys 54 to 60 all configure phone number verification: codes, a mask, and several SMS masks
    /// and texts.
    /// </summary>
    PhoneNumberVeificationCodes = 54,
    PhoneNumberVeificationMask = 55,
    PhoneNumberVeificationSMSDisplayPattern = 56,
    PhoneNumberVeificationSMSFullMask = 57,
    PhoneNumberVeificationSMSCompleteMask = 58,
    PhoneNumberVeificationSMSProcessMask = 59,
    PhoneNumberVeificationSMSCueText = 60,
    AllowClientConfirmationViaNFC = 61,
    UseAdvancedInputToEnterCode = 62,
    UseAutoComplete = 63,
    AutoCompleteDelay = 64,
    SendSMSAfterAttempt = 65,
    ClientConfirmationMessagePoollerInterval = 66,
    IvrRecallAmount = 67,
    DisablePaymentBatch = 68,
    DisableNextButtonMessageOnPhoneNumberVerificationPage = 69,
    DoNotBlockKioskIfPosSerialIsEmpty = 70,
    PushIdentificationTimeout = 71,
    PushPollingInterval = 72,
    UseLastHighestCommission = 73,
    OnlyOneBillForChange = 74,
    ForceGoToServicesBeforeAllCommandsAreExecuted = 75,
    ServiceSearchPriorityModeViaNfc = 76,
    /// <summary>
    /// The first letter of Сard here, and of Сonfig at 81, is Cyrillic, so a name typed with a
    /// Latin C will not match it in source or in Enum.Parse.
    /// </summary>
    HideСardNumber = 77,
    XToken = 78,
    DoNotSaveEvents = 79,
    VirtualTokensBinsListUpdateFrequency = 80,
    SendСonfigFileToServer = 81,
    LightThemePeriod = 82,
    QrConfirmCashoutPollingInterval = 83,
    TerminalWorkSchedule = 84,
    TerminalWorkScheduleOffset = 85,
    /// <summary>
    /// Keys 86 to 91 hold one code list per mobile operator, each under its own key.
    /// </summary>
    LifcellCodes = 86,
    VodafoneCodes = 87,
    KyivstarCodes = 88,
    PeopleNetCodes = 89,
    IntertelecomCodes = 90,
    ThreeMobCodes = 91,
    EndpointsEncryptionSettings = 92,
    BaseKioskComandsToSend = 93,
    CashoutPushInterval = 94,
    EnableTerminalEvaluations = 95,
    NcpPaymentMethodsWithClientIdentification = 96,
    SaveReturnBillHistory = 97,
    RequestBatchTimeout = 98,
    CheckInnInBnk = 99,
    WaitNoteStoredTimeout = 100,
    EnableUrlEnumerationOnValidation = 101,
    DisableTelegramBotCnsConfirm = 102,
    ClientIentificationPollingInterval = 103,
    TelegramBotCnsConfirmQrUrl = 104,
    SMSMessengerSendingTimeout = 105,
    TelegramPopUpQrTimeout = 106,
    UsePopupForTelegramBotCnsConfirm = 107,
    EnableLoggingPaymentSnapshot = 108,
    ResendPaymentSignCertAfterStart = 109,
    ShouldAddSignCertSerialToPayment = 110,
    DiiaQrRefreshTimeout = 111,
    DispatcherFtpUrl = 112,
    ModemPingUrl = 113,
    KioskComparisonIgnoreList = 114,
    DisableOSRebootAfterUpdatingKioskProperties = 115,
    UseSelectCnsMethodPopup = 116,
    TrySendTelegramCode = 117,
    HaltPayoutIfDispansedEqual = 118,
    RevalidateAllServices = 119,
    ToggleFullNameInputOnSpace = 120,
    /// <summary>
    /// Keys 121 to 126 pair a process mask with a complete mask for the first, last and middle
    /// name. Keys 136 to 138 add full, complete and process masks for Inn.
    /// </summary>
    FirstNameProcessMask = 121,
    FirstNameCompleteMask = 122,
    LastNameProcessMask = 123,
    LastNameCompleteMask = 124,
    MiddleNameProcessMask = 125,
    MiddleNameCompleteMask = 126,
    CallYourselfPhones = 127,
    UseCallYourself = 128,
    UseCallYourselfBtnMessage = 129,
    AllowEditSettingsAboveSkin = 130,
    SendSMSIfDisagreeWithCall = 131,
    UseTeleramBotTO = 132,
    TelegramBotTOQrUrl = 133,
    PaymentMethodButtons = 134,
    ClearUnusedServiceButtons = 135,
    InnFullMask = 136,
    InnCompleteMask = 137,
    InnProcessMask = 138,
    NeedCloseEmptyCassettes = 139,
    SendUnknownVirtualTokenBinEvents = 140,
    UseLegacyFullNameInput = 141,
    /// <summary>
    /// Keys 142 to 145, the service card settings, close the range.
    /// </summary>
    ServiceCardRequirePin = 142,
    ServiceCardTokensDisabled = 143,
    ServiceCardLoginDisabled = 144,
    ServiceCardMaxPerUser = 145
}
