/*
 * One line of a price breakdown, bound by Newtonsoft to the code, name and price keys.
 */
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus;

public class ArticleDto
{
    #region Properties

    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("price")]
    public int Price { get; set; }
    #endregion
}
