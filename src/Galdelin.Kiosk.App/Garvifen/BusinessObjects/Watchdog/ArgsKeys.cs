/*
 * String keys that name watchdog start-up arguments; each constant's value matches its name,
 * except CmdCommandStr, whose key is cmd_command_str.
 */
namespace Garvifen.BusinessObjects.Watchdog;
public static class ArgsKeys{
    public const string ApplicationUrl = "ApplicationUrl";
    public const string ClickOnceWaitingTime = "ClickOnceWaitingTime";
    public const string ClickOnceApplicationPublicTokenKey = "ClickOnceApplicationPublicTokenKey";
    public const string NeedRestartDispatcher = "NeedRestartDispatcher";
    public const string CmdCommandStr = "cmd_command_str";
    public const string NeedRestartOs = "NeedRestartOs";
}
