/*
 * Profile edit contract where DataContractSerializer requires Name and PersonalDataProcessingAgree
 * to be present, while Email and the consent date may be omitted.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;

[DataContract]
public class EditClientRequest
{
    [DataMember(IsRequired = true)]
    public string Name { get; set; }

    [DataMember]
    public string Email { get; set; }

    [DataMember(IsRequired = true)]
    public bool? PersonalDataProcessingAgree { get; set; }

    [DataMember]
    public DateTime? PersonalDataProcessingAgreeDate { get; set; }
}
