/*
 * Client profile contract whose DataMember properties each read and write their own private
 * backing field, so data-contract serialization carries the id, name, phone, email and the
 * personal-data consent flag and date.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.KioskApi.Data;

[DataContract]
[Serializable]
public class ClientData
{
    /// <summary>
    /// Shared key string equal to the class name; code that stores or fetches this object by that
    /// name must use the same constant so both sides match.
    /// </summary>
    public const string SESSION_STORE_NAME = "ClientData";

    private int _clientId;

    [DataMember]
    public int ClientId
    {
        get { return _clientId; }
        set { _clientId = value; }
    }

    private string _name;

    [DataMember]
    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    private string _mobilePhone;

    [DataMember]
    public string MobilePhone
    {
        get { return _mobilePhone; }
        set { _mobilePhone = value; }
    }

    private string _email;

    [DataMember]
    public string Email
    {
        get { return _email; }
        set { _email = value; }
    }

    /// <summary>
    /// Nullable, so the consent flag has three states: true, false, or null when no answer is held.
    /// </summary>
    private bool? _personalDataProcessingAgree;

    [DataMember]
    public bool? PersonalDataProcessingAgree
    {
        get { return _personalDataProcessingAgree; }
        set { _personalDataProcessingAgree = value; }
    }

    private DateTime? _personalDataProcessingAgreeDate;

    [DataMember]
    public DateTime? PersonalDataProcessingAgreeDate
    {
        get { return _personalDataProcessingAgreeDate; }
        set { _personalDataProcessingAgreeDate = value; }
    }

    /// <summary>
    /// Unlike the other properties this one has no DataMember attribute, so DataContractSerializer
    /// leaves it out because the class is marked DataContract.
    /// </summary>
    public decimal? MultimediaId { get; set; }
}
