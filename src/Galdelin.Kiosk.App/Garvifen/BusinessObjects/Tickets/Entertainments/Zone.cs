/*
 * A priced area of a hall section: its seats share one colour and one ticket price, with an
 * optional count of tickets left and a text for that count.
 */
using Newtonsoft.Json;

using System.Drawing;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments;

[DataContract(Name = "Zone", Namespace = "")]
public class Zone
{
    [JsonProperty("i")]
    [DataMember(EmitDefaultValue = false)]
    public string Id { get; set; }

    [JsonProperty("d")]
    [DataMember(EmitDefaultValue = false)]
    public string Description { get; set; }

    [JsonProperty("sc")]
    [DataMember(EmitDefaultValue = false)]
    public Color SeatsColor { get; set; }

    [JsonProperty("tp")]
    [DataMember(EmitDefaultValue = false)]
    public decimal TicketPrice { get; set; }

    [JsonProperty("ta")]
    [DataMember(EmitDefaultValue = false)]
    public int? TicketAvail { get; set; }

    [JsonProperty("tad")]
    [DataMember(EmitDefaultValue = false)]
    public string TicketAvailDesc { get; set; }

    [JsonProperty("s")]
    [DataMember(EmitDefaultValue = false)]
    public Seat[] Seats { get; set; }

    #region Properties

    /// <summary>
    /// Shows the price with group separators and no decimals in the current culture, such as
    /// "1,500" for 1500 in en-US; shows Description instead when the price is 0.
    /// </summary>
    public string Info
    {
        get { return this.TicketPrice != 0 ? this.TicketPrice.ToString("N0") : this.Description; }
    }

    #endregion  //  Properties
}
