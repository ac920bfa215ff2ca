/*
 * Response carrying a single ClientTemplate payment template.
 */
using Garvifen.BusinessObjects.Client;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNixTemplate;

public class GeveldeNixTemplateResponse : BaseApiResponse
{
    public ClientTemplate ClientTemplate { get; set; }
}
