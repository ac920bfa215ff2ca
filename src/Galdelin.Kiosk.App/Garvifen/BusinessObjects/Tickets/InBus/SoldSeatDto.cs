/*
 * One seat sold in a payment, with its passenger, its own price, and the id, car_id and tos_id
 * values; the last two are read from the same keys as in CarInfoDto.
 */
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class SoldSeatDto
    {
        #region Properties

        [JsonProperty("passenger")]
        public PassengerDto Passenger { get; set; }

        [JsonProperty("price")]
        public PriceDto Price { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("car_id")]
        public string CarId { get; set; }

        [JsonProperty("tos_id")]
        public string TosId { get; set; }

        #endregion  //  Properties
    }
}
