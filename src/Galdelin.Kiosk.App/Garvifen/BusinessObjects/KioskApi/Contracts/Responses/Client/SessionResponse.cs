/*
 * Session result carrying the session identifier, client id, verification id and methods, the full
 * name, whether verification is required, and a free-form settings dictionary.
 */
using Garvifen.BusinessObjects.Verification;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;

public class SessionResponse : BaseApiResponse
{
    public string SessionGuid { get; set; }
    public int ClientId { get; set; }
    public long VerificationId { get; set; }
    public ICollection<VerificationMethod> VerificationMethods { get; set; }
    public string FullName { get; set; }
    public bool VerificationRequired { get; set; }
    public Dictionary<string, object> Settings { get; set; }
}
