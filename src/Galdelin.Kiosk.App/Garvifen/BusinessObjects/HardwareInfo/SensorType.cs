/*
 * Sensor reading kinds with implicit values from Voltage = 0 to Data = 10; inserting a member
 * would shift the later numbers.
 */
namespace Garvifen.BusinessObjects.HardwareInfo
{
    public enum SensorType
    {
        Voltage,
        Clock,
        Temperature,
        Load,
        Fan,
        Flow,
        Control,
        Level,
        Factor,
        Power,
        Data,

        // Added for the names the callers use that stand for no existing member.
        Throughput = 11
    }
}
