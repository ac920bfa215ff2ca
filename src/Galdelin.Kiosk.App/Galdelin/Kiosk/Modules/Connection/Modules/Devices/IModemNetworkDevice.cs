/*
 * Extends INetworkDevice with the modem's attached port and AT command sending, which returns a
 * success flag and the response text. It also adds a wrapper that runs an action against the
 * device asynchronously.
 */
using Garvifen.BusinessObjects.ATCommands;
using System.ComponentModel;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Devices;

public interface IModemNetworkDevice: INetworkDevice, IDisposable, INotifyPropertyChanged
{
    /// <summary>
    /// Порт/COM-порт, к которому подключено устройство
    /// </summary>
    String AttachedPort { get; }

    Task SafeRunCommandAsync(Action<IModemNetworkDevice> action, CancellationToken token = default);
    Task<(Boolean success, string response)> SendCommandAsync(ATCommandData commandData, CancellationToken token = default);
}
