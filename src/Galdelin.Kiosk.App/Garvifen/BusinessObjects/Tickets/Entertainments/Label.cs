/*
 * Text placed at an X and Y point on the hall plan, keyed n, x and y in JSON; ToString returns the
 * name for display.
 */
using Newtonsoft.Json;

using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments;

[DataContract(Name = "Label", Namespace = "")]
public class Label
{
    [JsonProperty("n")]
    [DataMember(EmitDefaultValue = false)]
    public string Name { get; set; }

    [JsonProperty("x")]
    [DataMember(EmitDefaultValue = false)]
    public int CoordinateX { get; set; }

    [JsonProperty("y")]
    [DataMember(EmitDefaultValue = false)]
    public int CoordinateY { get; set; }

    public override string ToString()
    {
        return this.Name;
    }
}
