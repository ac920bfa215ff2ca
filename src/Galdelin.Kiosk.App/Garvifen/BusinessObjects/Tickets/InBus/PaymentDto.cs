/*
 * Describes one payment as the supplier returns it: identifiers, state, owner contacts, the booked
 * travel, the seats sold with their passengers and prices, the overall price and the two
 * counterparts. Newtonsoft fills it from JSON by the snake_case keys in the attributes. Keys that
 * are absent leave strings and objects null and numbers at 0.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class PaymentDto
    {        
        #region Properties

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("outer_id")]
        public string OuterId { get; set; }

        [JsonProperty("sale_point_name")]
        public string SalePointName { get; set; }

        [JsonProperty("asps_code")]
        public string AspsCode { get; set; }

        [JsonProperty("asps_code_2")]
        public string AspsCode2 { get; set; }

        [JsonProperty("state")]
        public int State { get; set; }

        [JsonProperty("is_electronic")]
        public string IsElectronic { get; set; }

        /// <summary>
        /// A missing creation_time key leaves DateTime.MinValue, so check for it before showing or
        /// comparing times.
        /// </summary>
        [JsonProperty("creation_time")]
        public DateTime CreationDateTime { get; set; }

        [JsonProperty("owner_email")]
        public string OwnerEmail { get; set; }

        [JsonProperty("owner_phone")]
        public string OwnerPhone { get; set; }

        [JsonProperty("travel")]
        public TravelDto Travel { get; set; }

        [JsonProperty("sold_seats")]
        public List<SoldSeatDto> SoldSeats { get; set; }

        [JsonProperty("price")]
        public PriceDto Price { get; set; }

        [JsonProperty("owner_id")]
        public int OwnerId { get; set; }

        [JsonProperty("boarding_pass")]
        public int BoardingPass { get; set; }

        [JsonProperty("counterparts")]	
        public CounterPartsDto CounterParts { get; set; }

        #endregion  //  Properties
    }
}
