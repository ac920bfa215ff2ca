/*
 * Vendor id, product id and the parent part of the instance id of a USB device instance path, such
 * as USB\VID_12D1&PID_1001&MI_00\6&2A1B3C4D&0&0000 (VID 12D1, PID 1001, identity 6&2A1B3C4D). The
 * interfaces of one composite device share the vendor and product ids and that identity.
 */
using System.Text.RegularExpressions;

namespace Galdelin.Kiosk.Modules.Connection.Data.WinData;

public class USBDeviceInfo
{
    private static readonly Regex InstancePath = new(@"VID_([0-9A-F]{4})&PID_([0-9A-F]{4})[^\\]*\\([^\\&]+&[^\\&]+)", RegexOptions.IgnoreCase);

    public string VID { get; private init; }
    public string PID { get; private init; }
    public string IdentityID { get; private init; }

    /// <summary>
    /// Null when the text holds no vendor and product id followed by an instance id.
    /// </summary>
    public static USBDeviceInfo Parse(string deviceId)
    {
        var match = InstancePath.Match(deviceId ?? string.Empty);
        if (!match.Success)
        {
            return null;
        }

        return new USBDeviceInfo
        {
            VID = match.Groups[1].Value,
            PID = match.Groups[2].Value,
            IdentityID = match.Groups[3].Value
        };
    }
}
