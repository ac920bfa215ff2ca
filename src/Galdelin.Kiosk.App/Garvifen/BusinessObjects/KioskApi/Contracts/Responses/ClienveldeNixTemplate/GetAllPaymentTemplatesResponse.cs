/*
 * Response carrying a sequence of ClientTemplate payment templates.
 */
using Garvifen.BusinessObjects.Client;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNixTemplate;

public class GetAllPaymentTemplatesResponse : BaseApiResponse
{
    public IEnumerable<ClientTemplate> ClientTemplates { get; set; }
}
