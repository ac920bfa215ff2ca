/*
 * Describes one hardware component by its name and type, together with an array of its sensor
 * readings.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.HardwareInfo;

[DataContract]
public class HardwareData
{
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public HardwareType HardwareType { get; set; }

    [DataMember]
    public SensorData[] Sensors { get; set; }
}
