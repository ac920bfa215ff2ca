/*
 * Flag values for service menu tabs, one bit each. Exit is -1 with all bits set, so Exit.HasFlag
 * matches every tab.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Data
{
    [Flags]
    public enum ServiceMenuTab
    {
        Main = 1,
        Encashment = 2,
        Logs = 4,
        Certificate = 8,
        Devices = 16,
        Settings = 32,
        Todos = 64,
        Exit = -1
    }
}
