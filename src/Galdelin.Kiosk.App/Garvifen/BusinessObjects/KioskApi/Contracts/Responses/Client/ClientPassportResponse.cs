/*
 * Response wrapping one ClientPassport record.
 */
using Garvifen.BusinessObjects.KioskApi.Data;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client
{
    public class ClientPassportResponse : BaseApiResponse
    {
        public ClientPassport ClientPassport { get; set; }
    }
}
