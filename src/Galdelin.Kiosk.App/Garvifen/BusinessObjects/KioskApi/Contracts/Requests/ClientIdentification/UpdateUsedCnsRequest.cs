/*
 * Request and reply for updating a used CnsId; the request's constructors chain, so the
 * two-argument form sets CnsId through the one-argument form and then sets CodeSender.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;

public class UpdateUsedCnsReponse
{
    [DataMember]
    public bool Result { get; set; }
}

public class UpdateUsedCnsRequest
{
    public UpdateUsedCnsRequest()
    { }

    public UpdateUsedCnsRequest(long cnsId) : this()
    { 
        CnsId = cnsId; 
    }

    public UpdateUsedCnsRequest(long cnsId, CodeSender codeSender) : this(cnsId)
    {
        this.CodeSender = codeSender;
    }

    [DataMember]
    public long CnsId {  get; set; }

    [DataMember]
    public CodeSender CodeSender { get; set; }
}
