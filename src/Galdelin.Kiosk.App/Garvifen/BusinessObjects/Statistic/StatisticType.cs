/*
 * Describes one statistic type as a data contract: its id, the author id it belongs to, whether
 * values are grouped by object id, and integer codes for the grouping period and the sending
 * frequency.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Statistic
{

    /// <summary> 
    /// Типы статистики
    /// </summary>
    [DataContract(Name = "StatisticType", Namespace = "")]
    public class StatisticType
    { 
        [DataMember]
        public int StatisticTypeID { get; set; }

        /// <summary>
        /// Идентификатор AuthorID
        /// </summary>
        [DataMember]
        public int StatisticAuthorID { get; set; }

        /// <summary>
        /// Группировать по ObjectID
        /// </summary>
        [DataMember]
        public bool GroupByObjectID { get; set; }

        [DataMember]
        public int GroupPeriodType { get; set; }

        [DataMember]
        public int SendingFrequency { get; set; }
    }
}
