/*
 * Central table of relative server routes, grouped by region into payment, event, command,
 * settings, update, client, verification and messaging areas. Each route starts with a version
 * segment such as v1.0, v2.0 or v1.1, and the rest is a literal path. Many routes come in pairs, a
 * plain form and a Zip form. The Zip form either adds a /Zip segment or glues Zip onto the last
 * segment, so one form cannot be derived from the other by rule. Because these are public const
 * fields, callers copy the values in at compile time, so a changed route reaches a caller only
 * after that caller is rebuilt.
 */
namespace Galdelin.Kiosk.Integration.Api.Consts
{
    public static class KioskApiUrls
    {
        #region Payment
        #region Validation
        /// <summary>
        /// This is payment validation. Its Zip twin differs only by an extra /Zip segment, which is
        /// the common pattern for the payment routes.
        /// </summary>
        public const string Validate = "v1.0/Kiosk/Payment/Validate";
        public const string ValidateZip = "v1.0/Kiosk/Payment/Validate/Zip";
        #endregion

        #region Information
        public const string ServicesForTerminalPayment = "v1.0/Kiosk/Payment/ServicesForTerminalPayment";
        public const string ServiceParameters = "v1.0/Kiosk/Payment/ServiceParameters";
        #endregion

        #region Payment flow
        /// <summary>
        /// The plain and /Zip forms of the payment notification are separate constants. Nothing in
        /// this class switches between them, so each call site picks one.
        /// </summary>
        public const string SendPaymentNotification = "v1.0/Kiosk/Payment/SendPaymentNotification";
        public const string SendPaymentNotificationZip = "v1.0/Kiosk/Payment/SendPaymentNotification/Zip";

        /// <summary>
        /// Batch upload exists in two API versions side by side, and the v2.0 route only swaps the
        /// version segment. For example, v1.0/Kiosk/Payment/Batch becomes v2.0/Kiosk/Payment/Batch.
        /// </summary>
        public const string PaymentBatch = "v1.0/Kiosk/Payment/Batch";
        public const string PaymentBatchV2 = "v2.0/Kiosk/Payment/Batch";

        /// <summary>
        /// The Zip batch route stays on v1.0, so it shares its path prefix with PaymentBatch, not
        /// with PaymentBatchV2.
        /// </summary>
        public const string PaymentBatchZip = "v1.0/Kiosk/Payment/Batch/Zip";

        #endregion

        #region Get info
        /// <summary>
        /// Single-payment info exists only on v1.0, while the bulk queries below have version
        /// variants.
        /// </summary>
        public const string PaymentInfo = "v1.0/Kiosk/Payment/Info";

        /// <summary>
        /// Both versions of the all-payments query exist only in a Zip form. The path ends in
        /// GetAllZip as one segment rather than in a separate /Zip segment.
        /// </summary>
        public const string GeveldeNixsInfoZipV1 = "v1.0/Kiosk/Payment/Info/GetAllZip";
        public const string GeveldeNixsInfoZipV2 = "v2.0/Kiosk/Payment/Info/GetAllZip";

        /// <summary>
        /// Lookup by NcpId sits under Info on v1.0, while the receipt lookup by the same id sits
        /// under Receipt on v2.0.
        /// </summary>
        public const string GeveldeNixsByNcpId = "v1.0/Kiosk/Payment/Info/GeveldeNixsByNcpId";
        #endregion

        #region Get ClientInfoByPhone
        /// <summary>
        /// Client lookup by phone is nested under the payment Info path, not under the kiosk/client
        /// routes further down.
        /// </summary>
        public const string ClientByPhone = "v1.0/Kiosk/Payment/Info/ClientByPhone";
        #endregion

        #region Get receipts
        /// <summary>
        /// The receipt route exists in both versions, and the V1 and V2 forms differ only in their
        /// version segment.
        /// </summary>
        public const string GeveldeNixReceiptsV1 = "v1.0/Kiosk/Payment/Receipt";

        /// <summary>
        /// The NcpId receipt route extends the v2.0 receipt path with a ReceiptByNcpId segment, so
        /// it exists only in the v2.0 tree.
        /// </summary>
        public const string GeveldeNixReceiptsV2 = "v2.0/Kiosk/Payment/Receipt";
        public const string GeveldeNixReceiptsByNcpId = "v2.0/Kiosk/Payment/Receipt/ReceiptByNcpId";
        #endregion

        #region Ncp
        /// <summary>
        /// The Ncp routes come as four plain and Zip pairs sharing the Payment/Ncp prefix. Each Zip
        /// form appends /Zip to its plain path.
        /// </summary>
        public const string ValidateNcp = "v1.0/Kiosk/Payment/Ncp/ValidateNcp";
        public const string ValidateNcpZip = "v1.0/Kiosk/Payment/Ncp/ValidateNcp/Zip";
        public const string StartNcp = "v1.0/Kiosk/Payment/Ncp/StartNcp";
        public const string StartNcpZip = "v1.0/Kiosk/Payment/Ncp/StartNcp/Zip";
        public const string ConfirmNcp = "v1.0/Kiosk/Payment/Ncp/ConfirmNcp";
        public const string ConfirmNcpZip = "v1.0/Kiosk/Payment/Ncp/ConfirmNcp/Zip";
        /// <summary>
        /// The constant name repeats Ncp, but the last path segment is just CheckNcp.
        /// </summary>
        public const string CheckNcpStatusNcp = "v1.0/Kiosk/Payment/Ncp/CheckNcp";
        public const string CheckNcpStatusNcpZip = "v1.0/Kiosk/Payment/Ncp/CheckNcp/Zip";
        #endregion

        #region Encashment
        public const string EncashmentCheck = "v1.0/Kiosk/Payment/EncashmentCheck";
        #endregion

        /// <summary>
        /// This payment route sits outside any region and has no Zip form.
        /// </summary>
        public const string DisableCurrentСertificate = "v1.0/Kiosk/Payment/DisableCurrentСertificate";

        #region Delivery
        /// <summary>
        /// This payment delivery route is distinct from DeliveryPayout further down, which uses the
        /// Payout segment instead of Payment.
        /// </summary>
        public const string DeliveryPayment = "v1.0/Kiosk/Payment/Delivery";
        public const string DeliveryPaymentZip = "v1.0/Kiosk/Payment/Delivery/Zip";
        #endregion

        #region Cassette
        /// <summary>
        /// Cassette close has both v1.0 and v2.0 forms, while cassette open exists only on v1.0.
        /// </summary>
        public const string CloseCassetteV1 = "v1.0/Kiosk/Payment/Cassette/Close";
        public const string CloseCassetteV2 = "v2.0/Kiosk/Payment/Cassette/Close";

        public const string OpenCassette = "v1.0/Kiosk/Payment/Cassette/Open";

        /// <summary>
        /// The Zip close route uses the v2.0 path while the Zip open route stays on v1.0, so the
        /// version cannot be assumed uniform within one group.
        /// </summary>
        public const string CloseCassetteZip = "v2.0/Kiosk/Payment/Cassette/Close/Zip";
        public const string OpenCassetteZip = "v1.0/Kiosk/Payment/Cassette/Open/Zip";
        #endregion

        #region Bank
        /// <summary>
        /// The bank routes share the Payment/Bank prefix. GeveldeNixTemplate is on v2.0 and the
        /// others are on v1.0.
        /// </summary>
        public const string Bank = "v1.0/Kiosk/Payment/Bank";

        public const string GeveldeNixTemplate = "v2.0/Kiosk/Payment/Bank/GeveldeNixTemplate";
        public const string GetPayerInfoByPhoneNumber = "v1.0/Kiosk/Payment/Bank/GetPayerInfoByPhoneNumber";
        #endregion
        #endregion

        #region Core

        #region Kiosk
        /// <summary>
        /// This kiosk info route uses the Info segment. The similarly named KioskInfo route further
        /// down uses Update instead.
        /// </summary>
        public const string Kiosk = "v1.0/Kiosk/Info/Kiosk";
        #endregion

        #region EventLog
        /// <summary>
        /// The event log has a single-entry route with its Zip form, plus a separate Zip-only
        /// route, NewEventLog, for a whole log.
        /// </summary>
        public const string NewEventLogEntry = "v1.0/Kiosk/Event/NewEventLogEntry";
        public const string NewEventLogEntryZip = "v1.0/Kiosk/Event/NewEventLogEntry/Zip";
        public const string NewEventLogZip = "v1.0/Kiosk/Event/NewEventLog/Zip";
        #endregion

        #region KioskTraffic
        /// <summary>
        /// The event routes from here on follow the plain and /Zip pairing under v1.0/Kiosk/Event.
        /// For example, v1.0/Kiosk/Event/KioskDevicesChanged pairs with
        /// v1.0/Kiosk/Event/KioskDevicesChanged/Zip.
        /// </summary>
        public const string NewKioskTraffic = "v1.0/Kiosk/Event/NewKioskTraffic";
        public const string NewKioskTrafficZip = "v1.0/Kiosk/Event/NewKioskTraffic/Zip";


        #endregion

        #region KioskDevicesChanged
        public const string KioskDevicesChanged = "v1.0/Kiosk/Event/KioskDevicesChanged";
        public const string KioskDevicesChangedZip = "v1.0/Kiosk/Event/KioskDevicesChanged/Zip";
        #endregion

        #region TerminalStatistics
        public const string NewTerminalStatistics = "v1.0/Kiosk/Event/NewTerminalStatistics";
        public const string NewTerminalStatisticsZip = "v1.0/Kiosk/Event/NewTerminalStatistics/Zip";
        #endregion

        #region NotClosedKioskLocks
        public const string NotClosedKioskLocks = "v1.0/Kiosk/Event/NotClosedKioskLocks";
        public const string NotClosedKioskLocksZip = "v1.0/Kiosk/Event/NotClosedKioskLocks/Zip";
        #endregion

        #region Leads
        /// <summary>
        /// The Leads region also holds SaveConfigConnectionHistory and its Zip form, whose path has
        /// no Leads segment. Only the Leads constant maps to Event/Leads.
        /// </summary>
        public const string SaveConfigConnectionHistory = "v1.0/Kiosk/Event/SaveConfigConnectionHistory";
        public const string Leads = "v1.0/Kiosk/Event/Leads";
        public const string SaveConfigConnectionHistoryZip = "v1.0/Kiosk/Event/SaveConfigConnectionHistory/Zip";
        #endregion

        #region Voting

        public const string SaveVotingStatistic = "v1.0/Kiosk/Event/SaveVotingStatistic";
        public const string SaveVotingStatisticZip = "v1.0/Kiosk/Event/SaveVotingStatistic/Zip";
        #endregion

        #region Certificate

        /// <summary>
        /// Certificate generation uses the Command segment on v2.0. The new-kiosk Zip route hangs
        /// off this path with a NewKioskZip segment and has no plain form.
        /// </summary>
        public const string GenerateCertificate = "v2.0/Kiosk/Command/GenerateCertificate";

        //Zip

        public const string GenerateCertificateZip = "v2.0/Kiosk/Command/GenerateCertificate/Zip";
        #endregion

        #region New Certificate

        /// <summary>
        /// Generating a new certificate is a separate v2.0 Command route from the plain generation
        /// above, and it has its own /Zip companion.
        /// </summary>
        public const string GenerateNewCertificate = "v2.0/Kiosk/Command/GenerateNewCertificate";

        //Zip

        public const string GenerateNewCertificateZip = "v2.0/Kiosk/Command/GenerateNewCertificate/Zip";
        #endregion

        #region New Kiosk Certificate
        //Zip

        public const string GenerateCertificateForNewKioskZip = "v2.0/Kiosk/Command/GenerateCertificate/NewKioskZip";
        #endregion

        #region New Signed Certificate
        /// <summary>
        /// The signed-certificate pair stays on v1.0, while the other certificate routes above are
        /// on v2.0.
        /// </summary>
        public const string GenerateNewSignedCertificate = "v1.0/Kiosk/Command/GenerateNewSignedCertificate";

        //Zip
        public const string GenerateNewSignedCertificateZip = "v1.0/Kiosk/Command/GenerateNewSignedCertificate/Zip";
        #endregion
        #region Settings
        /// <summary>
        /// Smpt client settings
        /// </summary>
        public const string SmtpClient = "v1.0/Kiosk/Setting/SmtpClient";

        /// <summary>
        /// Setting for user
        /// </summary>
        public const string User = "v1.0/Kiosk/Setting/User";

        #region Service Cards

        /// <summary>
        /// Get carc codes for all services
        /// </summary>
        public const string ServiceCards = "v1.0/Kiosk/Setting/ServiceCard/Zip";

        /// <summary>
        /// Get Pepper (salt) for cart codes of services
        /// </summary>
        public const string ServiceCardPepper = "v1.0/Kiosk/Setting/ServiceCard/Pepper";

        /// <summary>
        /// Get Service by its Card Hash
        /// </summary>
        public const string ServiceCardLookup = "v1.0/Kiosk/Setting/ServiceCard/Lookup";

        /// <summary>
        /// Send registered card codes
        /// </summary>
        public const string ServiceCardRegisterZip = "v1.0/Kiosk/Setting/ServiceCard/Register/Zip";
        #endregion
        #endregion

        #region Update

        #region AddressTable
        /// <summary>
        /// Get AddressTables (Streets, Districts)
        /// </summary>
        public const string AddressTable = "v1.0/Kiosk/Update/AddressTable";
        #endregion

        #region Ads
        /// <summary>
        /// Get adds by kiosk
        /// </summary>
        public const string Ad = "v1.0/Kiosk/Update/Ad";
        #endregion

        #region BillAcceptInfos
        /// <summary>
        /// Get info about bills
        /// </summary>
        public const string BillAcceptInfos = "v1.0/Kiosk/Update/BillAcceptInfos";
        #endregion

        #region ButtonsInfo
        /// <summary>
        /// Get info about services on buttons
        /// </summary>
        public const string ButtonsInfo = "v1.0/Kiosk/Update/ButtonsInfo";

        /// <summary>
        /// Get info about one need one ButtonInfo
        /// </summary>
        public const string ButtonInfoZip = "v1.0/Kiosk/Update/ButtonsInfo/GetButtonInfo/Zip";

        /// <summary>
        /// Get hashes of buttons settings
        /// </summary>
        public const string ButtonsHashesZip = "v1.0/Kiosk/Update/ButtonsInfo/GetButtonsHashes/Zip";
        #endregion

        #region ButtonsType
        /// <summary>
        /// Get button types
        /// </summary>
        public const string ButtonsType = "v1.0/Kiosk/Update/ButtonsType";
        #endregion

        #region Command
        /// <summary>
        /// Get command for kiosk
        /// </summary>
        public const string Command = "v1.0/Kiosk/Update/Command";
        #endregion

        #region CommandsCount
        /// <summary>
        /// Commands count in buffer for kiosk
        /// </summary>
        public const string CommandsCount = "v1.0/Kiosk/Update/CommandsCount";
        #endregion

        #region CommandStatus
        /// <summary>
        /// Change status of the command
        /// </summary>
        public const string CommandStatus = "v1.0/Kiosk/Update/CommandStatus";

        //Zip

        /// <summary>
        /// Change status of the command
        /// </summary>
        public const string CommandStatusZip = "v1.0/Kiosk/Update/CommandStatus/Zip";
        #endregion

        #region CurrencyRates
        /// <summary>
        /// Get currency rates
        /// </summary>
        public const string GetCurrencyRates = "v1.0/Kiosk/Update/GetCurrencyRates";
        #endregion

        #region DoPlannedConnect
        /// <summary>
        /// Planned connect exists on v1.0 and v2.0, but its Zip form is defined only on v2.0.
        /// </summary>
        public const string DoPlannedConnectV1 = "v1.0/Kiosk/Update/DoPlannedConnect";
        public const string DoPlannedConnectV2 = "v2.0/Kiosk/Update/DoPlannedConnect";

        public const string DoPlannedConnectZip = "v2.0/Kiosk/Update/DoPlannedConnect/Zip";
        #endregion

        #region Kiosk
        /// <summary>
        /// Get information about the kiosk
        /// </summary>
        public const string KioskInfo = "v1.0/Kiosk/Update/KioskInfo";

        /// <summary>
        /// Get information about the kiosks list
        /// </summary>
        public const string KioskInfoList = "v1.0/Kiosk/Update/KioskInfoList";

        /// <summary>
        /// The constant name ends in Response but the path does not. Its Zip form glues Zip onto
        /// the last segment with no slash, so VirtualTokensBinsList becomes
        /// VirtualTokensBinsListZip.
        /// </summary>
        public const string GetVirtualTokensBinsListResponse = "v1.0/Kiosk/Update/KioskInfoList/VirtualTokensBinsList";
        public const string GetVirtualTokensBinsListResponseZip = "v1.0/Kiosk/Update/KioskInfoList/VirtualTokensBinsListZip";

        /// <summary>
        /// Get information about the kiosks list for site
        /// </summary>
        public const string KioskListForSite = "v1.0/Kiosk/Update/KioskListForSite";

        /// <summary>
        /// Get a picture of the kiosk map
        /// </summary>
        public const string KioskMapZip = "v1.0/Kiosk/Update/KioskMapZip";
        #endregion

        #region Languages
        /// <summary>
        /// Get language batch
        /// </summary>
        public const string LanguagesBatchZip = "v1.0/Kiosk/Update/LanguagesBatchZip";

        /// <summary>
        /// Get languages
        /// </summary>
        public const string Languages = "v1.0/Kiosk/Update/Languages";

        /// <summary>
        /// Get one (one of default) language
        /// </summary>
        public const string LanguagesZip = "v1.0/Kiosk/Update/LanguagesZip";
        #endregion

        #region News
        /// <summary>
        /// Get news by kiosk
        /// </summary>
        public const string News = "v1.0/Kiosk/Update/News";
        #endregion

        #region PlayList
        /// <summary>
        /// Get playlist to kiosk
        /// </summary>
        public const string PlayList = "v1.0/Kiosk/Update/PlayList";
        #endregion

        #region ServicesInfo
        /// <summary>
        /// Get information services
        /// </summary>
        public const string ServicesInfo = "v1.0/Kiosk/Update/ServicesInfo";

        /// <summary>
        /// Get list of hashes services
        /// </summary>
        public const string ServicesInfoHash = "v1.0/Kiosk/Update/ServicesInfoHash";

        /// <summary>
        /// Get list of services
        /// </summary>
        public const string ServicesInfoHashZip = "v1.0/Kiosk/Update/ServicesInfoHashZip";

        /// <summary>
        /// Get list of services
        /// </summary>
        public const string ServicesInfoHashByServicesZip = "v1.0/Kiosk/Update/ServicesInfoHashZip/ServicesInfoHashByServices";

        /// <summary>
        /// Get info about service
        /// </summary>
        public const string ServicesInfoItem = "v1.0/Kiosk/Update/ServicesInfoItem";
        /// <summary>
        /// Zip is joined to the segment here, as in ServicesInfoHashZip above. UpdateCellZip below
        /// instead adds a /Zip segment.
        /// </summary>
        public const string ServicesInfoItemZip = "v1.0/Kiosk/Update/ServicesInfoItemZip";

        #endregion

        #region StatisticsTypes
        /// <summary>
        /// Get types for statistics
        /// </summary>
        public const string StatisticsTypes = "v1.0/Kiosk/Update/StatisticsTypes";
        #endregion

        #region SurveyProfile
        /// <summary>
        /// Get info about surveyProfile
        /// </summary>
        public const string SurveyProfile = "v1.0/Kiosk/Update/SurveyProfile";
        #endregion

        #region SurveyProfileQuestions
        /// <summary>
        /// Get SurveyProfileQuestions
        /// </summary>
        public const string SurveyProfileQuestions = "v1.0/Kiosk/Update/SurveyProfileQuestions";
        #endregion

        #region SurveyQuestions
        /// <summary>
        /// Get SurveyQuestions
        /// </summary>
        public const string SurveyQuestions = "v1.0/Kiosk/Update/SurveyQuestions";
        #endregion

        #region SynchronizeTime
        /// <summary>
        /// Set date and time to kiosk
        /// </summary>
        public const string SynchronizeTime = "v1.0/Kiosk/Update/SynchronizeTime";
        #endregion

        #region UpdateCell
        /// <summary>
        /// Update informations about AccessPoint of kiosk
        /// </summary>
        public const string UpdateCell = "v1.0/Kiosk/Update/UpdateCell";
        /// <summary>
        /// The UpdateCell Zip form is a separate /Zip segment under the plain route.
        /// </summary>
        public const string UpdateCellZip = "v1.0/Kiosk/Update/UpdateCell/Zip";
        #endregion

        #region UpdateSoftwareVersion
        /// <summary>
        /// Get information about software and drivers updating
        /// </summary>
        public const string UpdateSoftwareVersion = "v1.0/Kiosk/Update/UpdateSoftwareVersion";

        /// <summary>
        /// Get information about software and drivers updating
        /// </summary>
        public const string UpdateSoftwareVersionZip = "v1.0/Kiosk/Update/UpdateSoftwareVersion/Zip";
        #endregion

        #region Weather
        /// <summary>
        /// Get weather for kiosk
        /// </summary>
        public const string Weather = "v1.0/Kiosk/Update/Weather";
        #endregion

        #region Ping
        /// <summary>
        /// To check connection to API
        /// </summary>
        public const string Ping = "v1.0/Kiosk/Update/Ping";
        #endregion
        #endregion

        #region Client
        /// <summary>
        /// Route for saving kiosk user registration
        /// </summary>
        public const string ClientRegister = "v1.0/kiosk/client/register";
        /// <summary>
        /// Route for finishing kiosk user registration
        /// </summary>
        public const string ClientRegisterFinish = "v1.0/kiosk/client/registerfinish";
        /// <summary>
        /// Route for saving kiosk user mail
        /// </summary>
        public const string ClientLogin = "v1.0/kiosk/client/login";
        /// <summary>
        /// Route for changing kiosk user password
        /// </summary>
        public const string ClientForgotPassword = "v1.0/kiosk/client/forgotpassword";
        /// <summary>
        /// Route for finishing changing kiosk password
        /// </summary>
        public const string ClientForgotPasswordFinish = "v1.0/kiosk/client/forgotpasswordfinish";
        /// <summary>
        /// Getting user info
        /// </summary>
        public const string Client = "v1.0/kiosk/client";
        /// <summary>
        /// The client routes use lowercase kiosk/client in their paths, unlike the capitalised
        /// Kiosk elsewhere, and each string is kept exactly as written.
        /// </summary>
        public const string ClientChangePassword = "v1.0/kiosk/client/changepassword";

        /// <summary>
        /// Getting user last 30 paid payments
        /// </summary>
        public const string ClientPaidPayments = "v1.0/kiosk/client/payment";

        /// <summary>
        /// Getting user last 30 paid payments after save code
        /// </summary>
        public const string ClientPaidPaymentsKoshik = "v1.0/kiosk/client/payment/koshik";

        /// <summary>
        /// Save payment code
        /// </summary>
        public const string ClienveldeNixsKoshik = "v1.0/kiosk/client/payment/koshik/codes";

        /// <summary>
        /// Getting payment template
        /// </summary>
        public const string ClienveldeNixTemplate = "v1.0/kiosk/client/payment/template";

        /// <summary>
        /// Update payment template
        /// </summary>
        public const string UpdateClienveldeNixTemplate = "v1.0/kiosk/client/payment/template/update";

        /// <summary>
        /// Delete payment template
        /// </summary>
        public const string DeleteClienveldeNixTemplate = "v1.0/kiosk/client/payment/template/delete";
        /// <summary>
        /// Get all templates
        /// </summary>
        public const string ClienveldeNixTemplates = "v1.0/kiosk/client/payment/template/all";

        /// <summary>
        /// Checking if template was paid
        /// </summary>
        public const string ClienveldeNixStatus = "v1.1/kiosk/client/payment/status";

        /// <summary>
        /// Save current payment as favorite
        /// </summary>
        public const string ClienveldeNixSaveAsTemplate = "v1.0/kiosk/client/payment/save";
        #endregion

        #region Logs
        /// <summary>
        /// Save kiosks logs
        /// </summary>
        public const string SaveLogs = "v1.0/kiosk/update/logs/save";
        #endregion

        #region Verification by deposit amount
        /// <summary>
        /// Url to get services with verification
        /// </summary>
        public const string ServiceVerification = "v1.0/Kiosk/Payment/Verification/Services";

        /// <summary>
        /// Url to get detailed verification info
        /// </summary>
        public const string VerificationFieldsToFill = "v1.0/Kiosk/Payment/Verification/FieldsToFill";

        /// <summary>
        /// Url to get live verification info
        /// </summary>
        public const string VerificationLiveFields = "v1.0/Kiosk/Payment/Verification/LiveFields";

        /// <summary>
        /// Url to validate entered info
        /// </summary>
        public const string VerificationValidateFields = "v1.0/Kiosk/Payment/Verification/ValidateFields";
        #endregion

        #region Payment methods

        /// <summary>
        /// Payment method types are read through the Update group, not the Payment group.
        /// </summary>
        public const string PaymentMethodTypes = "v1.0/Kiosk/Update/PaymentMethods/Types";
        #endregion

        #region Multimedia
        /// <summary>
        /// Multimedia content is read from the Update group, and no Zip form is defined.
        /// </summary>
        public const string Multimedia = "v1.0/Kiosk/Update/Multimedia";

        #endregion

        #region PaymentDetailsDictionary
        /// <summary>
        /// The blacklist route is a child path of the dictionary route, adding a /Blacklist
        /// segment.
        /// </summary>
        public const string PaymentDetailsDictionary = "v1.0/Kiosk/Update/PaymentDetailsDictionary";
        public const string BlacklisveldeNixDetailsDictionary = "v1.0/Kiosk/Update/PaymentDetailsDictionary/Blacklist";
        #endregion

        #region Ui Resources
        /// <summary>
        /// The constant name UiResources maps to the path segment UpdateUiResources.
        /// </summary>
        public const string UiResources = "v1.0/Kiosk/Update/UpdateUiResources";
        #endregion

        #region SoftwareUpdate

        /// <summary>
        /// Progress reports sit under the CommandStatus path, as a child of the CommandStatus route
        /// defined earlier.
        /// </summary>
        public const string SendSoftwareUpdateProgress = "v1.0/Kiosk/Update/CommandStatus/SoftwareUpdateProgress";
        #endregion

        #region Bank Protect payment

        /// <summary>
        /// Url to get card number by token during Refund
        /// </summary>
        public const string GetCardNumberFromToken = "v1.0/Kiosk/Payment/Bank/GetCardNumberFromToken";

        #endregion

        #region Messages

        /// <summary>
        /// All routes under Messages/MessagePoll, this one and the Check constants below, are
        /// single v1.0 routes with no Zip form.
        /// </summary>
        public const string GetClientConfirmationMessage = "v1.0/Kiosk/Messages/MessagePoll/GetClientConfirmationMessage";

        #endregion

        #region ClientPhoneNumberVerification
        /// <summary>
        /// Phone verification has a plain and /Zip pair under ClientVerification. The full-name
        /// confirmation pair below uses a ClientFullName segment instead, despite sharing this
        /// region.
        /// </summary>
        public const string PhoneNumberVerification = "v1.0/Kiosk/ClientVerification/PhoneNumberVerification";
        public const string PhoneNumberVerificationZip = "v1.0/Kiosk/ClientVerification/PhoneNumberVerification/Zip";
        public const string ConfirmClientFullName = "/v1.0/Kiosk/ClientFullName/ConfirmClientFullName";
        public const string ConfirmClientFullNameZip = "/v1.0/Kiosk/ClientFullName/ConfirmClientFullName/Zip";

        #endregion

        #region ClientVerificationUsedCns
        /// <summary>
        /// This route is nested one level under the phone verification path.
        /// </summary>
        public const string UpdateUsedCns = "v1.0/Kiosk/ClientVerification/PhoneNumberVerification/UpdateUsedCns";
        #endregion

        #region CheckMonoPushResponse

        /// <summary>
        /// Each push-response check below differs from this one only in its last segment.
        /// </summary>
        public const string CheckMonoPushResponse = "v1.0/Kiosk/Messages/MessagePoll/CheckMonoPushResponse";

        #endregion

        #region CheckTelriRenPushResponse

        public const string CheckTelriRenPushResponse = "v1.0/Kiosk/Messages/MessagePoll/CheckTelriRenPushResponse";

        #endregion CheckTelriRenPushResponse

        #region CheckBankVostokPushResponse

        public const string CheckBankVostokPushResponse = "v1.0/Kiosk/Messages/MessagePoll/CheckBankVostokPushResponse";

        #endregion CheckBankVostokPushResponse

        #region CheckBankPushResponse

        public const string CheckBankPushResponse = "v1.0/Kiosk/Messages/MessagePoll/CheckBankPushResponse";

        #endregion CheckBankPushResponse

        #region CheckQrConfirmCashoutResponse

        public const string CheckQrConfirmCashoutResponse = "v1.0/Kiosk/Messages/MessagePoll/CheckQrConfirmCashoutResponse";

        #endregion

        #region CheckTelegramIdentifcation
        public const string CheckTelegramIdentifcation = "v1.0/Kiosk/Messages/MessagePoll/CheckTelegramIdentifcation";
        #endregion

        #region NewTech
        /// <summary>
        /// The NewTech region mixes one Event Zip route and one Update route, so a region does not
        /// imply a path group.
        /// </summary>
        public const string SendServiceStatisticZip = "v1.0/Kiosk/Event/ServiceStatistic/Zip";

        public const string SendKioskConfig = "v1.0/Kiosk/Update/KioskConfig/SendKioskConfig";
        #endregion

        #region SendPaymentSignKeys
        /// <summary>
        /// Sign-key upload exists on v1.0 and v2.0, and both forms are Zip-only under the Command
        /// segment.
        /// </summary>
        public const string SendPaymentSignKeyZip = "v1.0/Kiosk/Command/PaymentSignKey/Zip";
        #endregion

        #region KioskSignKeyV2
        public const string SendPaymentSignKeyZipV2 = "/v2.0/Kiosk/Command/PaymentSignKey/Zip";
        #endregion

        #region FirewallRules
        public const string FirewallRules = "v1.0/Kiosk/Update/Firewall/GetFirewallRules";
        #endregion

        #region SendKioskCommand
        /// <summary>
        /// This is a Zip route whose constant name omits Zip.
        /// </summary>
        public const string SendKioskCommand = "/v1.0/Kiosk/Update/SendKioskCommand/Zip";
        #endregion

        #region PayoutDevice
        /// <summary>
        /// The payout routes use their own Payout segment, separate from the Payment tree, and pair
        /// a plain form with /Zip.
        /// </summary>
        public const string DeliveryPayout = "v1.0/Kiosk/Payout/PayoutDelivery";
        public const string DeliveryPayoutZip = "v1.0/Kiosk/Payout/PayoutDelivery/Zip";
        #endregion

        #region Evaluation
        /// <summary>
        /// Reading the evaluation config and sending an evaluation share the TerminalEvaluation
        /// path.
        /// </summary>
        public const string GetEvaluationConfig = "v1.0/Kiosk/Update/TerminalEvaluation/GetEvaluationConfig";
        public const string SendTerminalEvaluation = "v1.0/Kiosk/Update/TerminalEvaluation/SendTerminalEvaluation";
        #endregion

        #region ReturnBillToHistory
        /// <summary>
        /// Returned-bill history is sent through the Update group, apart from the Bills route
        /// below.
        /// </summary>
        public const string SendReturnBillToHistory = "v1.0/Kiosk/Update/SendReturnBillToHistory";
        #endregion

        #region KioskToDo

        /// <summary>
        /// The to-do routes for sending and fetching items share the KioskToDo segment.
        /// </summary>
        public const string SendToDos = "v1.0/Kiosk/KioskToDo/SendToDos";
        public const string GetKioskToDoItems = "v1.0/Kiosk/KioskToDo/GetKioskToDoItems";

        #endregion

        #region BillHistory
        /// <summary>
        /// This is the only route in this table under a Bills segment, and its path text is used
        /// literally.
        /// </summary>
        public const string SendBillMoveHistory = "v1.0/Kiosk/Bills/BillHitory/UpdateBillMoveHistory";
        #endregion

        #region Refund payment
        /// <summary>
        /// The refund and its SMS confirmation are sibling routes under Payment/Refund.
        /// </summary>
        public const string RefundPayment = "v1.0/Kiosk/Payment/Refund/RefundPayment";
        public const string RefundPaymentSmsConfirm = "v1.0/Kiosk/Payment/Refund/RefundPaymentSmsConfirm";
        #endregion
        #endregion
    }
}
