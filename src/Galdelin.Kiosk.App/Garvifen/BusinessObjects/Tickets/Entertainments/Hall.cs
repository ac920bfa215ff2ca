/*
 * Layout of an event hall, readable both as compact JSON with one- to three-letter keys and
 * through the DataContract serializer under the property names. A hall holds sections, each
 * section holds zones, and each zone holds seats.
 */
using Newtonsoft.Json;

using System.Linq;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments;

[DataContract(Name = "Hall", Namespace = "")]
public class Hall
{
    /// <summary>
    /// Sums TicketAvail over every zone of every section and counts a null as 0, so zones of 10,
    /// null and 5 give 15. Sections and every Zones array must be set when this is read.
    /// </summary>
    public int AvailableTickets
    {
        get { return this.Sections.Sum(section => section.Zones.Sum((zone) => zone.TicketAvail.GetValueOrDefault())); }
    }

    [JsonProperty("t")]
    [DataMember(EmitDefaultValue = false)]
    public HallTypes HallType { get; set; }

    [JsonProperty("w")]
    [DataMember(EmitDefaultValue = false)]
    public int Width { get; set; }

    [JsonProperty("h")]
    [DataMember(EmitDefaultValue = false)]
    public int Height { get; set; }

    [JsonProperty("d")]
    [DataMember(EmitDefaultValue = false)]
    public string Description { get; set; }

    [JsonProperty("s")]
    [DataMember(EmitDefaultValue = false)]
    public Section[] Sections { get; set; }

    [JsonProperty("ph")]
    [DataMember(EmitDefaultValue = false)]
    public int PlaceHeight { get; set; }

    [JsonProperty("pw")]
    [DataMember(EmitDefaultValue = false)]
    public int PlaceWidth { get; set; }

    [JsonProperty("pfs")]
    [DataMember(EmitDefaultValue = false)]
    public int PlaceFontSize { get; set; }
}
