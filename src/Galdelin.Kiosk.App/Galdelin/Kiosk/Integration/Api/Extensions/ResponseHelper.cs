/*
 * Turns a non-success HTTP response into an Exception whose message is the response body text, and
 * otherwise passes the response through.
 */
namespace Galdelin.Kiosk.Integration.Api.Extensions
{
    public static class ResponseHelper
    {
        public static async Task<HttpResponseMessage> CheckResponseAsync(this HttpResponseMessage response, CancellationToken cancellationToken = default)
        {
            if(!response.IsSuccessStatusCode)
            {
                var errMessage = await response.Content.ReadAsStringAsync(cancellationToken);
                throw new Exception(errMessage);
            }

            return response;
        }


        /// <summary>
        /// This overload takes an unawaited send, so a call can be chained directly onto SendAsync.
        /// </summary>
        public static async Task<HttpResponseMessage> CheckResponseAsync(this Task<HttpResponseMessage> task, CancellationToken cancellationToken = default)
        {
            var response = await task;
            response = await response.CheckResponseAsync(cancellationToken);
            return response;
        }

    }

}
