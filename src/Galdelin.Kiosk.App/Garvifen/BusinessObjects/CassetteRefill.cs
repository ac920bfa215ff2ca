using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Попыка пополнения кассеты
    /// </summary>
    [DataContract(Name = "CassetteRefill", Namespace = "")]
    public class CassetteRefill
    {
        /// <summary>
        /// Идентификатор кассеты
        /// </summary>
        [DataMember]
        public long CassId { get; set; }

        /// <summary>
        /// Сумма попытки пополнения
        /// </summary>
        [DataMember]
        public decimal Amount { get; set; }

        /// <summary>
        /// Дата попытки пополнения
        /// </summary>
        [DataMember]
        public DateTime RegDate { get; set; }

        /// <summary>
        /// Загруженные купюры
        /// </summary>
        [DataMember]
        public List<BillsInfo> RefillBills { get; set; }
    }
}
