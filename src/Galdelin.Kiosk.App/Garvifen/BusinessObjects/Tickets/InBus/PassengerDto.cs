/*
 * The name and surname of the passenger on a sold seat; keys that are absent leave them null.
 */
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class PassengerDto
    {
        #region Properties

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        #endregion  //  Properties
    }
}
