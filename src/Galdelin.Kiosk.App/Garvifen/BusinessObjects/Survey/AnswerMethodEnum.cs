/*
 * Ways a survey answer is entered, serialized under the contract name AnswerMethodId.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Survey;

[DataContract(Name = "AnswerMethodId", Namespace = "")]
public enum AnswerMethodEnum
{
    [EnumMember] Check = 1,
    [EnumMember] Number = 2,
    [EnumMember] Text = 3,
}
