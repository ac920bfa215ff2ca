/*
 * A station as an id and a name read from "idx" and "name"; StationsDto wraps the list under
 * "stations", which is null when that key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class StationDto
    {
        #region Properties

        [JsonProperty("idx")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        #endregion  //  Properties
    }

    public class StationsDto
    {
        #region Properties

        [JsonProperty("stations")]
        public List<StationDto> Stations { get; set; }

        #endregion  //  Properties
    }
}
