/*
 * One seat in a zone of a hall plan: id, description, column and row numbers, drawing coordinates,
 * state, and a link to another seat, all read from short JSON keys.
 */
using Newtonsoft.Json;

using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments;

[DataContract(Name = "Seat", Namespace = "")]
public class Seat
{
    [JsonProperty("i")]
    [DataMember(EmitDefaultValue = false)]
    public string Id { get; set; }

    [JsonProperty("d")]
    [DataMember(EmitDefaultValue = false)]
    public string Description { get; set; }

    [JsonProperty("cn")]
    [DataMember(EmitDefaultValue = false)]
    public int ColumnNumber { get; set; }

    [JsonProperty("rn")]
    [DataMember(EmitDefaultValue = false)]
    public int RowNumber { get; set; }

    [JsonProperty("x")]
    [DataMember(EmitDefaultValue = false)]
    public int CoordinateX { get; set; }

    [JsonProperty("y")]
    [DataMember(EmitDefaultValue = false)]
    public int CoordinateY { get; set; }

    [JsonProperty("st")]
    [DataMember(EmitDefaultValue = false)]
    public SeatStates State { get; set; }

    /// <summary>
    /// Holds another seat's Id as text; nothing here checks that such a seat exists in the hall.
    /// </summary>
    [JsonProperty("lsi")]
    [DataMember(EmitDefaultValue = false)]
    public string LinkedToSeatId { get; set; }

    [JsonProperty("lst")]
    [DataMember(EmitDefaultValue = false)]
    public bool LinkedToSellTogether { get; set; }

    /// <summary>
    /// Returns Description, which can be null.
    /// </summary>
    public override string ToString()
    {
        return this.Description;
    }
}
