/*
 * Country record with an id and three Name* strings, all optional; a null member is left out of
 * DataContractSerializer output, and the root uses an empty XML namespace.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Transport
{
    [DataContract(Namespace = "")]
    public class Country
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
