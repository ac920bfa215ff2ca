/*
 * Holds a device's transmitted and received byte counts and derives their combined total.
 */
using Galdelin.Kiosk.Modules.Connection.DBus.Services.NetworkManager;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Devices;

public class DeviceStats
{
    public ulong TxBytes { get; set; }
    public ulong RxBytes { get; set; }

    public ulong TotalBytes => TxBytes + RxBytes;
}
