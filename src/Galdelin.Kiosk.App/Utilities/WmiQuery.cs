/*
 * Windows Management Instrumentation reads (System.Management): the first non-null value of one
 * field of a WMI class, the monitors' EDID identity from root\wmi WmiMonitorID, and the product key
 * kept by the licensing service. On other systems WMI is absent and each read throws
 * PlatformNotSupportedException; callers treat a failed read as no value.
 */
using System.Management;

namespace Utilities;

public static class WmiQuery
{
    public static T ExecuteWmiQuery<T>(string requestType, string fieldName)
    {
        using var searcher = new ManagementObjectSearcher($"SELECT {fieldName} FROM {requestType}");
        foreach (ManagementBaseObject item in searcher.Get())
        {
            if (item[fieldName] is { } value)
                return (T)value;
        }
        return default;
    }

    public static List<WmiMonitorDetails> GetMonitorDetails()
    {
        var monitors = new List<WmiMonitorDetails>();
        using var searcher = new ManagementObjectSearcher(@"root\wmi", "SELECT * FROM WmiMonitorID");
        foreach (ManagementBaseObject item in searcher.Get())
        {
            monitors.Add(new WmiMonitorDetails
            {
                InstanceName = item["InstanceName"] as string,
                Manufacturer = EdidText(item["ManufacturerName"]),
                ProductCodeID = EdidText(item["ProductCodeID"]),
                SerialNum = EdidText(item["SerialNumberID"])
            });
        }
        return monitors;
    }

    /// <summary>
    /// WmiMonitorID holds its texts as arrays of character codes padded with zeros.
    /// </summary>
    private static string EdidText(object codes) =>
        codes is ushort[] chars ? new string(chars.TakeWhile(c => c != 0).Select(c => (char)c).ToArray()) : string.Empty;
}

public class WmiMonitorDetails
{
    public string InstanceName { get; set; }
    public string Manufacturer { get; set; }
    public string ProductCodeID { get; set; }
    public string SerialNum { get; set; }
}

public static class Win32Helper
{
    public static string WindowsProductKey =>
        WmiQuery.ExecuteWmiQuery<string>("SoftwareLicensingService", "OA3xOriginalProductKey") ?? string.Empty;
}
