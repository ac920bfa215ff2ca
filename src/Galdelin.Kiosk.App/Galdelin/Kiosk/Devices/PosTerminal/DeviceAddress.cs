/*
 * Network address of a card terminal: IP address and port, both as text, as the settings hold
 * them; stored as JSON under the terminal's LastUsedAddress config key and written to the event
 * log as "ip:port".
 */
namespace Galdelin.Kiosk.Devices.PosTerminal;

public class DeviceAddress
{
    public string IpAddress { get; set; }

    public string Port { get; set; }

    public override string ToString() => $"{IpAddress}:{Port}";
}
