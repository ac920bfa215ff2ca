/*
 * Models a seat map reply: SeatsDto holds the request context under "ctx", the car summary, and
 * the numbers of free and busy places. The context repeats the values that pin down one trip on
 * one date: guididx, station ids, trip number, car, transport and provider. All of them are kept
 * as text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class SeatsContextDto
    {
        #region Properties

        [JsonProperty("guididx")]
        public string GuidIdx { get; set; }

        [JsonProperty("src_idx")]
        public string SourceId { get; set; }

        [JsonProperty("dst_idx")]
        public string DestinationId { get; set; }

        [JsonProperty("dep_date")]
        public DateTime DepartureDate { get; set; }

        [JsonProperty("trip_number")]
        public string TripNumber { get; set; }

        [JsonProperty("car_id")]
        public string CarId { get; set; }

        [JsonProperty("transport_idx")]
        public string TransportId { get; set; }

        [JsonProperty("provider_id")]
        public string ProviderId { get; set; }

        #endregion  //  Properties
    }

    public class SeatsDto
    {
        #region Properties

        [JsonProperty("ctx")]
        public SeatsContextDto Context { get; set; }

        [JsonProperty("car_info")]
        public CarInfoDto CarInfo { get; set; }

        /// <summary>
        /// These are place numbers only; nothing here checks them against the counts in CarInfo, or
        /// checks that the free and busy lists do not overlap.
        /// </summary>
        [JsonProperty("free_places")]
        public List<int> FreePlaces { get; set; }

        [JsonProperty("busy_places")]
        public List<int> BusyPlaces { get; set; }

        #endregion  //  Properties
    }
}
