/*
 * Builds an HttpRequestMessage with the given method and path, a JSON body made from bodyObj, and
 * any extra headers.
 */
namespace Galdelin.Kiosk.Integration.Api.Extensions
{
    public static class RequestHelper
    {
        public static HttpRequestMessage CreateRequest<TBody>(this TBody bodyObj, HttpMethod httpMethod, string urlPath, Dictionary<string, string> headers = null)
        {
            var requestMessage = new HttpRequestMessage(httpMethod, urlPath);
            requestMessage.Content = JsonContent.CreateJsonContent(bodyObj);

            if (headers != null)
            {
                foreach (var h in headers)
                {
                    // Headers.Add throws for content headers such as Content-Type, which belong on
                    // Content.
                    requestMessage.Headers.Add(h.Key, h.Value);
                }
            }
            return requestMessage;
        }
    }
}
