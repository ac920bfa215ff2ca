/*
 * Survey answer types numbered from one, so FillingAll has the value 3.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Survey;

[DataContract(Name = "AnswerTypeEnum", Namespace = "")]
public enum AnswerTypeEnum
{
    [EnumMember] SelectOneValue = 1,
    [EnumMember] SelectMultipleValue,
    [EnumMember] FillingAll
}
