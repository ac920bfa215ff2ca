/*
 * Success response whose constructor sets ResponseCode to 100.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Default;

public class OkResponse : BaseApiResponse
{
    public OkResponse() : base()
    {
        this.ResponseCode = (int)ApiStatusCode.Ok;
    }
}
