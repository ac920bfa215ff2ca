/*
 * Price of a payment or of one sold seat: a whole-number total and tax, plus article lines that
 * stay null when "articles" is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class PriceDto
    {
        #region Properties

        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("tax")]
        public int Tax { get; set; }

        [JsonProperty("articles")]
        public List<ArticleDto> Articles { get; set; }

        #endregion  //  Properties
    }
}
