/*
 * Response carrying a sequence of ClienveldeNixDetail records for paid payments.
 */
using Garvifen.BusinessObjects.Client;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;

public class PaidPaymentsResponse : BaseApiResponse
{
    public IEnumerable<ClienveldeNixDetail> Payments { get; set; }
}
