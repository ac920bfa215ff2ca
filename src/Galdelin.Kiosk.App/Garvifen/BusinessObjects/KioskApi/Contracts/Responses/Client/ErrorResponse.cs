/*
 * Error response that adds a text Message to the numeric ResponseCode.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;

public class ErrorResponse : BaseApiResponse
{
    public string Message { get; set; }
}
