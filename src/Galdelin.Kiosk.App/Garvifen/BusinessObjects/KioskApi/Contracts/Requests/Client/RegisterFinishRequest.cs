/*
 * Final registration contract: DataContractSerializer rejects input missing Name or
 * PersonalDataProcessingAgree, while Email, the consent date and VerificationCode are optional
 * members.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;

[DataContract]
public class RegisterFinishRequest
{
    [DataMember(IsRequired = true)]
    public string Name { get; set; }

    [DataMember]
    public string Email { get; set; }

    [DataMember(IsRequired = true)]
    public bool? PersonalDataProcessingAgree { get; set; }

    [DataMember]
    public DateTime? PersonalDataProcessingAgreeDate { get; set; }

    [DataMember]
    public string VerificationCode { get; set; }
}
