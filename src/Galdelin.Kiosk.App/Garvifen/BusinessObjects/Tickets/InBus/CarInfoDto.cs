/*
 * Seat totals for one car of a trip, read from JSON, where Name and Id bind to the tos_name and
 * tos_id keys rather than to keys of their own names.
 */
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class CarInfoDto
    {
        #region Properties

        [JsonProperty("tos_name")]
        public string Name { get; set; }

        [JsonProperty("tos_id")]
        public string Id { get; set; }

        [JsonProperty("car_id")]
        public string CarId { get; set; }

        [JsonProperty("free_count")]
        public int FreeCount { get; set; }

        [JsonProperty("busy_count")]
        public int BusyCount { get; set; }

        #endregion  //  Properties
    }
}
