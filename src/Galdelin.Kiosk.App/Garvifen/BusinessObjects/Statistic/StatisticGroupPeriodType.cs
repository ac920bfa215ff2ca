/*
 * Periods for grouping statistics, starting at Day = 1, so the default zero matches no member.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Statistic
{
    [DataContract(Name="StatisticGroupPeriodType", Namespace="")]
    public enum StatisticGroupPeriodType
    {
        [EnumMember]
        Day = 1,
        [EnumMember]
        Hour,
        [EnumMember]
        Minute,
        [EnumMember]
        Week,
        [EnumMember]
        Month,
    }
}
