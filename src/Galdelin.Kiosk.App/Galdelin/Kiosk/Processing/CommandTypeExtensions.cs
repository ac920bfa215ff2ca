/*
 * The ids of the remote commands (KioskCommand.CommandID) the processing server sends, as the
 * remote controller's switch turns them into requests. The server's own numbering is not in the
 * repository: these are numbered in the order of that switch, and the stand-in server
 * (stubs/ProcessingServer) queues commands by these ids.
 */
namespace Galdelin.Kiosk.Processing;

public static class CommandTypeExtensions
{
    public const int UpdateSoftware = 1;
    public const int RestartSoftware = 2;
    public const int RestartOS = 3;
    public const int UpdateServices = 4;
    public const int UpdateUsers = 5;
    public const int UpdateKioskProperties = 6;
    public const int UpdatePlayList = 7;
    public const int SendLogsToServer = 8;
    public const int DownloadFilm = 9;
    public const int UpdateAddress = 10;
    public const int UpdateStatisticsTypes = 11;
    public const int UpdateLanguages = 12;
    public const int ClearCachedRequests = 13;
    public const int DownloadBanners = 14;
    public const int UpdateSurvey = 15;
    public const int PerformRemoteEncashment = 16;
    public const int ShutdownOS = 17;
    public const int UpdateBillAcceptInfos = 18;
    public const int GenerateCertificate = 19;
    public const int ExecuteQuery = 20;
    public const int UpdateSurveyDetails = 21;
    public const int EnableRoute = 22;
    public const int UpdateSkin = 23;
    public const int UpdateCulture = 24;
    public const int DisableAuthorizationLock = 25;
    public const int UpdateVirtualPortSecurity = 26;
    public const int ReinitializeValidator = 27;
    public const int UpdateKioskConfiguration = 28;
    public const int EnableFirewall = 29;
    public const int PosSettlement = 30;
    public const int DownloadMultimedia = 31;
    public const int UpdatePaymentMethods = 32;
    public const int CompileAndRunNetCode = 33;
    public const int StopApp = 34;
    public const int UpdateDetailsDictionary = 35;
    public const int UpdateUiResources = 36;
    public const int UpdateNfcSettings = 37;
    public const int ReinitializePrinters = 38;
    public const int ClearDnsCache = 39;
    public const int UpdateTerminalActivitySettings = 40;
    public const int RunCmdCommand = 41;
    public const int RunExeFile = 42;
    public const int UpdateAd = 43;
    public const int CreateNewDbCommand = 44;
    public const int GenerateNewPaymentSignKeys = 45;
    public const int UpdateVirtualTokensBinsList = 46;
    public const int UpdateService = 47;
    public const int ApplyConfigFileFromServer = 48;
    public const int DisableFirewall = 49;
    public const int ClearDependencyCache = 50;
    public const int UpdateTerminalEvaluationSettings = 51;
    public const int UpdateWatchdogCommand = 52;
    public const int CheckDiskCommand = 53;
    public const int MoveBillsFromPayoutToStacker = 54;
    public const int RunAtCommand = 55;
    public const int RegenerateKioskCertificate = 56;
}
