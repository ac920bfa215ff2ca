/*
 * Seat summary of a route variant: the "bus_soft" key holds the free seat count, price, fee and
 * tos, all whole numbers that stay 0 when absent.
 */
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class SeatsGeneralDto
    {
        #region Properties

        [JsonProperty("bus_soft")]
        public SeatsGeneralInfoDto BusSoft { get; set; }

        #endregion  //  Properties
    }

    public class SeatsGeneralInfoDto
    {
        #region Properties

        [JsonProperty("free")]
        public int Free { get; set; }

        [JsonProperty("price")]
        public int Price { get; set; }

        [JsonProperty("fee")]
        public int Fee { get; set; }

        [JsonProperty("tos")]
        public int Tos { get; set; }

        #endregion  //  Properties
    }
}
