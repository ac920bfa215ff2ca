/*
 * Pairs a train with its cars; Cars has only a JsonProperty key, so it appears in JSON but not in
 * DataContractSerializer output.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.UZ
{
    [DataContract(Namespace = "")]
    public class TrainInfo
    {
        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("t")]
        public Train Train { get; set; }

        [JsonProperty("c")]
        public List<Car> Cars { get; set; }
    }
}
