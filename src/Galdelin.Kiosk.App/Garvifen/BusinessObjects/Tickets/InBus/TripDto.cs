/*
 * Details of one trip, shared by route variants and booked travel: id, end stations, transporter,
 * provider, state, hardware, el value, name and a per-invoice ticket cap.
 */
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus;

public class TripDto
{
    #region Properties

    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("src")]
    public StationDto SourceStation { get; set; }

    [JsonProperty("dst")]
    public StationDto DestinationStation { get; set; }

    [JsonProperty("transporter")]
    public string Transporter { get; set; }

    [JsonProperty("provider_id")]
    public string ProviderId { get; set; }

    [JsonProperty("state")]
    public string State { get; set; }

    [JsonProperty("hardware")]
    public string Hardware { get; set; }

    [JsonProperty("el")]
    public string ElectronicTicket { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// A whole number; a missing key leaves 0, which this type does not treat in any special way.
    /// </summary>
    [JsonProperty("max_tickets_per_invoice")]
    public int MaxTicketsPerInvoice { get; set; }

    #endregion
}
