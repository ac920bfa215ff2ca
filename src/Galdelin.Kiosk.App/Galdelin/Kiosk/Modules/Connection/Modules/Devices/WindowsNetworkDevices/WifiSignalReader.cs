/*
 * Reads the signal quality (percent) and the network name (SSID) of a Windows Wi-Fi adapter from
 * "netsh wlan show interfaces", in the block of the adapter whose Description is the given one.
 * Values the output does not give are null; a missing netsh throws.
 */
using System.Diagnostics;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Devices.WindowsNetworkDevices;

internal static class WifiSignalReader
{
    public static (int? quality, string networkName) GetSignalStrength(string adapterDescription)
    {
        var info = new ProcessStartInfo("netsh", "wlan show interfaces")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            CreateNoWindow = true
        };
        using var process = Process.Start(info);
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        int? quality = null;
        string networkName = null;
        var inBlock = false;
        foreach (var line in output.Split('\n'))
        {
            var colon = line.IndexOf(':');
            if (colon < 0)
            {
                continue;
            }

            var key = line[..colon].Trim();
            var value = line[(colon + 1)..].Trim();
            if (key == "Description")
            {
                inBlock = value == adapterDescription;
            }
            else if (inBlock && key == "SSID")
            {
                networkName = value;
            }
            else if (inBlock && key == "Signal" && int.TryParse(value.TrimEnd('%'), out var percent))
            {
                quality = percent;
            }
        }

        return (quality, networkName);
    }
}
