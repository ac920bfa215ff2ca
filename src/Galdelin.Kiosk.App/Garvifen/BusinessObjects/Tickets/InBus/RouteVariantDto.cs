/*
 * One route offer: provider and transport numbers, dates, times, duration, a seat summary and the
 * trip.
 */
using System;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class RouteVariantDto
    {
        #region Properties

        /// <summary>
        /// The guididx key is read as a Guid here but as a string in the seat context and travel
        /// types, so the value must be valid Guid text for this type to load.
        /// </summary>
        [JsonProperty("guididx")]
        public Guid IdGuid { get; set; }

        [JsonProperty("transport_type")]
        public int TransportType { get; set; }

        [JsonProperty("provider_id")]
        public int ProviderId { get; set; }

        [JsonProperty("dep_date")]
        public DateTime DepartureDate { get; set; }

        [JsonProperty("arr_date")]
        public DateTime ArriveDate { get; set; }

        [JsonProperty("src_dep")]
        public TimeSpan DepartureTime { get; set; }

        [JsonProperty("dst_arr")]
        public TimeSpan ArriveTime { get; set; }

        [JsonProperty("duration")]
        public TimeSpan Duration { get; set; }

        [JsonProperty("seats")]
        public SeatsGeneralDto SeatsGeneralInfo { get; set; }

        [JsonProperty("trip")]
        public TripDto TripInfo { get; set; }

        #endregion  //  Properties
    }
}
