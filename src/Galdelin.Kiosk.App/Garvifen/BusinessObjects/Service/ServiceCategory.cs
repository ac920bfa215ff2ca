using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Категории услуг 
    /// </summary>
    [Serializable()]
    [DataContract(Name = "ServiceCategory", Namespace = "")]
    public class ServiceCategory
    {
        /// <summary>
        /// Ид категории
        /// </summary>
        [DataMember]
        public int ServiceCategoryId { get; set; }

        /// <summary>
        /// Название категории
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ServiceCategoryName { get; set; }

        /// <summary>
        /// Ид предыдущей категории
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? CommonServiceCategoryId { get; set; }

        /// <summary>
        /// Количество часто совершаемых платежей в данной категории 
        /// (существует только в контексте выполнения, для сортировки категорий)
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? FMPaymentsCount { get; set; }
    }
}
