/*
 * Models a route search reply: RoutesDto pairs the search context under "ctx" with the route
 * variants under "vars". The context echoes the source and destination stations, the dates, the
 * other stations at each end and the station values that were used.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class RoutesContextDto
    {
        #region Properties

        [JsonProperty("src")]
        public StationDto SourceStation { get; set; }

        [JsonProperty("dst")]
        public StationDto DestinationStation { get; set; }

        [JsonProperty("dep_date")]
        public DateTime DepartureDateTime { get; set; }

        /// <summary>
        /// Not nullable, so a reply without ret_date leaves DateTime.MinValue here.
        /// </summary>
        [JsonProperty("ret_date")]
        public DateTime ReturnDateTime { get; set; }

        [JsonProperty("other_src")]
        public List<StationDto> OtherSourceStations { get; set; }

        [JsonProperty("other_dst")]
        public List<StationDto> OtherDestinationStations { get; set; }

        [JsonProperty("used_src")]
        public string UsedSource { get; set; }

        [JsonProperty("used_dst")]
        public string UsedDestination { get; set; }

        #endregion  //  Properties
    }

    public class RoutesDto
    {
        #region Properties

        [JsonProperty("ctx")]
        public RoutesContextDto Context { get; set; }

        [JsonProperty("vars")]
        public List<RouteVariantDto> Variants { get; set; }

        #endregion  //  Properties
    }
}
