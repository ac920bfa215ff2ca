/*
 * Returns VirtualTokensBinsList as one string rather than as a collection.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;

public class GetVirtualTokensBinsListResponse : BaseApiResponse
{
    public string VirtualTokensBinsList { get; set; }
}
