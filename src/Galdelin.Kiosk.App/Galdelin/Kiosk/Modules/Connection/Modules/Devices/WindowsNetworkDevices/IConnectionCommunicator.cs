/*
 * What the Windows network device manager gives the interfaces it creates (SetDataProvider): the
 * default routes read at start, the RAS phone book, the GPRS settings of an operator, and the
 * manager's view of manual modem configuration and of UAC.
 */
using DotRas;
using Galdelin.Kiosk.Modules.Connection.Data.WinData;
using SettingsConfig.PPPSettings;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Devices.WindowsNetworkDevices;

public interface IConnectionCommunicator
{
    WindowsRoute[] InitialRoutes { get; }

    RasPhoneBook PhoneBook { get; }

    bool IsConfiguredManually { get; }

    bool IsUACEnabled { get; }

    GprsSetting GetGPRSSettings(string mcc, string mnc);
}
