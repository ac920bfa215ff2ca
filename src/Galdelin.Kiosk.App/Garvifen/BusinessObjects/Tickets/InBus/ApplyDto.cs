/*
 * Holds the numeric "state" from a supplier reply; a missing key leaves it at 0.
 */
using Newtonsoft.Json;



namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class ApplyDto
    {
        #region Properties

        [JsonProperty("state")]
        public int State { get; set; }

        #endregion  //  Properties
    }
}
