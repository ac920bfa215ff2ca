/*
 * Response wrapping one ClientAddress record.
 */
using Garvifen.BusinessObjects.KioskApi.Data;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;

public class ClientAddressResponse : BaseApiResponse
{
    public ClientAddress ClientAddress { get; set; }
}
