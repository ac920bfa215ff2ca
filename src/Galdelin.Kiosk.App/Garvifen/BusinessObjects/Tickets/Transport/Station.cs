/*
 * Station record shaped like Country: an id plus three Name* strings, each omitted from
 * DataContractSerializer output when null, under an empty namespace.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Transport
{
    [DataContract(Namespace = "")]
    public class Station
    {
        [DataMember(EmitDefaultValue = false)]
        public string Id { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string NameUa { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string NameRu { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string NameEn { get; set; }
    }
}
