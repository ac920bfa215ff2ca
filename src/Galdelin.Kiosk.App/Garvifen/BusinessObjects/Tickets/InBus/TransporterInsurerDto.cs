/*
 * A named party, used for both the transporter and the insurer of a payment.
 */
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus;

public class TransporterInsurerDto
{
    #region Properties

    [JsonProperty("name")]
    public string Name { get; set; }

    #endregion
}
