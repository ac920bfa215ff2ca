/*
 * One entry of the server's language dictionary: its id and the text in Ukrainian, Russian and
 * English. A button or service names its title this way; the kiosk stores the three texts as
 * translations that share the entry's id.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Media
{
    [DataContract(Name = "ServiceLanguageDictionaryParam", Namespace = "")]
    public class ServiceLanguageDictionaryParam
    {
        [DataMember]
        public decimal LanguageId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UaLanguage { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string RuLanguage { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string EnLanguage { get; set; }
    }
}
