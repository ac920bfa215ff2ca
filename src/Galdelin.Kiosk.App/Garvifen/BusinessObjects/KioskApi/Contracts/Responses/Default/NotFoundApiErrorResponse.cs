/*
 * Ready-made error response whose constructor sets ResponseCode to 404 and Message to the enum
 * member name of ApiStatusCode.NotFound.
 */
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Default
{
    public class NotFoundApiErrorResponse : ErrorResponse
    {
        public NotFoundApiErrorResponse()
        {
            this.ResponseCode = (int)ApiStatusCode.NotFound;
            this.Message = ApiStatusCode.NotFound.ToString();
        }
    }
}
