/*
 * Outcome of a processing-server call: Error tells success from failure, ErrorInfo carries the
 * server's code, message and raw reply on failure, and the generic form adds the reply object.
 */
namespace Garvifen.BusinessObjects.KioskApi
{
    public class KioskApiResult
    {
        public bool Error { get; set; }

        public KioskApiError ErrorInfo { get; set; }
    }

    public class KioskApiResult<T> : KioskApiResult
    {
        /// <summary>
        /// Takes over the error state of a base result; Data is set by the caller on success.
        /// </summary>
        public KioskApiResult(KioskApiResult result)
        {
            Error = result.Error;
            ErrorInfo = result.ErrorInfo;
        }

        public T Data { get; set; }
    }

    public class KioskApiError
    {
        public string Message { get; set; }

        public ApiStatusCode StatusCode { get; set; }

        public string RawResponse { get; set; }
    }
}
