/*
 * Payment status text and a Found flag, returned with a ResponseCode.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;

public class ClienveldeNixStatusResponse : BaseApiResponse
{
    public string Status { get; set; }
    public bool Found { get; set; }
}
