/*
 * Checks the cash-desk settings for the chosen connection type and fills a SerialPortOptions for
 * the listener. The first problem found is reported as an error message instead of being thrown.
 */
using System.Net;
using CashDesk.Bridge;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;

namespace Galdelin.Kiosk.Processing.CashDeskGateway;

/// <summary>
/// Готує параметри <see cref="SerialPortListener"/> з налаштувань каси
/// (<see cref="CashDeskSettings"/>).
/// </summary>
public static class CashDeskLinkOptions
{
    /// <summary><c>true</c> — варіант зв'язку обрано й його параметри цілі.</summary>
    public static bool TryCreate(
        CashDeskSettings settings,
        out SerialPortOptions options,
        out string? error)
    {
        // On every false return, options is still a freshly constructed object, because each
        // branch assigns fields only after all of its checks pass.
        options = new SerialPortOptions();
        error = null;

        switch (settings.ConnectionType)
        {
            case CashDeskConnectionType.ComPort:
                if (string.IsNullOrWhiteSpace(settings.ComPort))
                {
                    error = "COM-порт каси не задано";
                    return false;
                }

                if (settings.BaudRate <= 0)
                {
                    error = $"Швидкість COM-порту каси хибна: {settings.BaudRate}";
                    return false;
                }

                // The port name is trimmed, so ' COM3 ' becomes 'COM3'. The baud rate has already
                // been checked to be positive.
                options.PortName = settings.ComPort.Trim();
                options.BaudRate = settings.BaudRate;
                return true;

            case CashDeskConnectionType.Tcp:
                if (!IPAddress.TryParse(settings.IpAddress?.Trim(), out var address))
                {
                    error = $"IP-адреса каси хибна: '{settings.IpAddress}'";
                    return false;
                }

                // Accepts 1 through 65535 inclusive; a port of 0 or 70000 is rejected.
                if (settings.TcpPort is <= 0 or > 65535)
                {
                    error = $"TCP-порт каси хибний: {settings.TcpPort}";
                    return false;
                }

                options.TcpListenPort = settings.TcpPort;
                // Stores the parsed address in its normalized text form rather than the raw input
                // with its surrounding spaces.
                options.TcpBindAddress = address.ToString();
                return true;

            default:
                error = $"Невідомий тип з'єднання з касою: {settings.ConnectionType}";
                return false;
        }
    }
}
