/*
 * Carries a software and database version string. The private field, not the property, is the
 * contract member, so the value is serialized under the name _version.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.SoftwareVersion
{
    /// <summary>
    /// Информация о версии ПО и БД
    /// </summary>
    [DataContract(Name = "SoftwareVersion", Namespace = "")]
    public class SoftwareVersion
    {
        [DataMember]
        private string _version;

        public string Version { get { return _version; } set { _version = value; } }
    }
}
