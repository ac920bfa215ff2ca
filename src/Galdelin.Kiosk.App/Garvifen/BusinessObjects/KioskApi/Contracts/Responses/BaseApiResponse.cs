/*
 * Base for every API response; derived defaults set ResponseCode, such as 100 in OkResponse and
 * 404 in NotFoundApiErrorResponse.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses;

public class BaseApiResponse
{
    public int ResponseCode { get; set; }
}
