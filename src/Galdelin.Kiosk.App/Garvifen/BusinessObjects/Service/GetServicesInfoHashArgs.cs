using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Аргументы для запроса получения Hash-a услуг
    /// </summary>
    [Serializable()]
    [DataContract(Name = "GetServicesInfoHashArgs", Namespace = "")]
    public class GetServicesInfoHashArgs
    {
        /// <summary>
        /// Идентификаторы услуг
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<int> ServiceIds { get; set; }
    }
}
