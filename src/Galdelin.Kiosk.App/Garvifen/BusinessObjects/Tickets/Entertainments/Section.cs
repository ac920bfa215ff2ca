/*
 * A rectangular part of a hall plan, placed at an offset inside the hall and holding its zones and
 * labels; JSON uses one-letter keys for it.
 */
using Newtonsoft.Json;

using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments;

[DataContract(Name = "Section", Namespace = "")]
public class Section
{
    [JsonProperty("i")]
    [DataMember(EmitDefaultValue = false)]
    public string Id { get; set; }

    [JsonProperty("w")]
    [DataMember(EmitDefaultValue = false)]
    public int Width { get; set; }

    [JsonProperty("h")]
    [DataMember(EmitDefaultValue = false)]
    public int Height { get; set; }

    /// <summary>
    /// Here x and y give the section's offset within the hall, not a seat or label position.
    /// </summary>
    [JsonProperty("x")]
    [DataMember(EmitDefaultValue = false)]
    public int HallOffsetX { get; set; }

    [JsonProperty("y")]
    [DataMember(EmitDefaultValue = false)]
    public int HallOffsetY { get; set; }

    [JsonProperty("z")]
    [DataMember(EmitDefaultValue = false)]
    public Zone[] Zones { get; set; }

    [JsonProperty("l")]
    [DataMember(EmitDefaultValue = false)]
    public Label[] Labels { get; set; }
}
