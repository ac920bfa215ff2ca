/*
 * The travel booked by a payment: source and destination stations, transport type, departure and
 * arrival dates and times, duration and trip details, read by Newtonsoft from the travel key of a
 * payment.
 */
using System;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class TravelDto
    {
        #region Properties

        [JsonProperty("guididx")]
        public string GuidIdx { get; set; }

        [JsonProperty("src")]
        public StationDto SourceStation { get; set; }

        [JsonProperty("dst")]
        public StationDto DestinationStation { get; set; }

        /// <summary>
        /// Held as text here, while RouteVariantDto reads transport_type as an int.
        /// </summary>
        [JsonProperty("transport_type")]
        public string TransportType { get; set; }

        [JsonProperty("dep_date")]
        public DateTime DepartureDateTime { get; set; }

        [JsonProperty("arr_date")]
        public DateTime ArrivalDateTime { get; set; }

        [JsonProperty("src_dep")]
        public TimeSpan SourceDepartureTime { get; set; }

        [JsonProperty("dst_arr")]
        public TimeSpan DestinationArrivalTime { get; set; }

        [JsonProperty("duration")]
        public TimeSpan Duration { get; set; }

        [JsonProperty("trip")]
        public TripDto Trip { get; set; }

        #endregion  //  Properties
    }
}
