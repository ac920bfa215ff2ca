/*
 * Groups the transporter and the insurer of a payment, each a named party, under the "transporter"
 * and "insurer" keys.
 */
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus;

public class CounterPartsDto
{
    #region Properties

    [JsonProperty("transporter")]
    public TransporterInsurerDto Transporter { get; set; }

    [JsonProperty("insurer")]
    public TransporterInsurerDto Insurer { get; set; }

    #endregion
}
