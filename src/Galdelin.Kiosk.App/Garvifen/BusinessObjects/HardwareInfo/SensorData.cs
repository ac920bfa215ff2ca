/*
 * Holds one sensor reading with its type and name; Value, Min and Max are nullable floats, and any
 * of them may be absent.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.HardwareInfo;

[DataContract]
public class SensorData
{
    [DataMember]
    public SensorType SensorType { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public float? Value { get; set; }

    [DataMember]
    public float? Min { get; set; }

    [DataMember]
    public float? Max { get; set; }
}
