/*
 * Response wrapping one ClientData profile.
 */
using Garvifen.BusinessObjects.KioskApi.Data;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client
{
    public class ClientResponse : BaseApiResponse
    {
        public ClientData ClientData { get; set; }
    }
}
