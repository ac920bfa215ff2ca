/*
 * Builds and sends GET and JSON POST requests and turns typed server replies into success or error
 * results. The GET helpers go through CreateRequest, then SendRequestAsync, which throws on a
 * failing HTTP status before the body is read. The result builders treat a success ResponseCode as
 * no error and attach the data. An ErrorResponse becomes an error carrying its message and code.
 * Any other reply throws ServerCommunicationException.
 */
using System.Net;
using System.Net.Http.Json;
using Galdelin.Kiosk.Modules.Connection.Extensions;
using Microsoft.AspNetCore.WebUtilities;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;

namespace Galdelin.Kiosk.Integration.Api.Extensions
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Sends a GET and returns the body as read by ReadJsonAsync, without checking its
        /// ResponseCode; a failing HTTP status throws earlier, in SendRequestAsync.
        /// </summary>
        public static async Task<TResponse?> GetAsync<TResponse>(
            this HttpClient httpClient,
            string baseUrl,
            Dictionary<string, string>? queryParams = null,
            Dictionary<string, string>? headers = null,
            CancellationToken cancellationToken = default)
        {
            var request = CreateRequest(baseUrl, HttpMethod.Get, queryParams, headers);
            var response = await httpClient.SendRequestAsync(request, cancellationToken);
            var data = await response.ReadJsonAsync<TResponse>(cancellationToken);

            return data;
        }

        /// <summary>
        /// Uses the same request path as GetAsync, then passes the read data to
        /// GetKioskApiResultAsync, so Data is set only on success.
        /// </summary>
        public static async Task<KioskApiResult<TResponse>?> GetAndCheckResponseAsync<TResponse>(
            this HttpClient httpClient,
            string baseUrl,
            Dictionary<string, string>? queryParams = null,
            Dictionary<string, string>? headers = null,
            CancellationToken cancellationToken = default)
            where TResponse : BaseApiResponse
        {
            var request = CreateRequest(baseUrl, HttpMethod.Get, queryParams, headers);
            var response = await httpClient.SendRequestAsync(request, cancellationToken);
            var data = await response.ReadJsonAsync<TResponse>(cancellationToken);
            return await response.GetKioskApiResultAsync(data, cancellationToken);
        }

        /// <summary>
        /// Unlike the GET helpers, the POST helpers call SendAsync directly, so the HTTP status is
        /// not checked here and the reply goes to ReadKioskApiResultJsonAsync as it is.
        /// </summary>
        public static async Task<KioskApiResult<TResponse>?> PostAndCheckResponseAsync<TResponse, TRequest>(
            this HttpClient httpClient,
            string baseUrl,
            TRequest requestData,
            Dictionary<string, string>? headers = null,
            CancellationToken cancellationToken = default)
            where TResponse : BaseApiResponse
        {
            var jsonContent = JsonContent.Create(requestData);
            var request = new HttpRequestMessage(HttpMethod.Post, baseUrl)
            {
                Content = jsonContent
            };

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // TryAddWithoutValidation skips format checks and returns false instead of
                    // throwing when it cannot add a header, such as a content header like
                    // Content-Type; that header is then not sent.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            var response = await httpClient.SendAsync(request, cancellationToken);
            return await response.ReadKioskApiResultJsonAsync<TResponse>(cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Returns the reply body read as TResponse, with neither the HTTP status nor the
        /// ResponseCode checked.
        /// </summary>
        public static async Task<TResponse?> PostAsync<TResponse, TRequest>(
            this HttpClient httpClient,
            string baseUrl,
            TRequest requestData,
            Dictionary<string, string>? headers = null,
            CancellationToken cancellationToken = default)
            where TResponse : BaseApiResponse
        {
            var jsonContent = JsonContent.Create(requestData);
            var request = new HttpRequestMessage(HttpMethod.Post, baseUrl)
            {
                Content = jsonContent
            };

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            var response = await httpClient.SendAsync(request, cancellationToken);
            return await response.ReadJsonAsync<TResponse>(cancellationToken);
        }

        /// <summary>
        /// Returns the response task without awaiting it, leaving status handling to the caller;
        /// SetOverrideCertificate is called only when a certificate is supplied.
        /// </summary>
        public static Task<HttpResponseMessage> PostAsJsonWithCertificateAsync<T>(
            this HttpClient client,
            string requestUri,
            T value,
            System.Security.Cryptography.X509Certificates.X509Certificate2? overrideCertificate = null,
            CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = JsonContent.Create(value)
            };

            if (overrideCertificate != null)
            {
                request.SetOverrideCertificate(overrideCertificate);
            }

            return client.SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// Data is set only when GetBaseKioskApiResult reports no error, so an error result never
        /// carries the reply object.
        /// </summary>
        public static KioskApiResult<T> GetKioskApiResult<T>(this T response)
            where T : BaseApiResponse
        {
            var result = new KioskApiResult<T>(response.GetBaseKioskApiResult());

            if (!result.Error)
            {
                result.Data = response;
            }

            return result;
        }

        public static KioskApiResult GetBaseKioskApiResult(this BaseApiResponse response)
        {
            // This check comes first, so a reply with a success ResponseCode counts as success
            // even if it is an ErrorResponse.
            if (response.ResponseCode == (int)ApiStatusCode.Ok)
            {
                return new KioskApiResult
                {
                    Error = false
                };
            }

            if (response is ErrorResponse exception)
            {
                return new KioskApiResult
                {
                    Error = true,
                    ErrorInfo = new KioskApiError
                    {
                        Message = exception.Message,
                        StatusCode = (ApiStatusCode)exception.ResponseCode,
                    }
                };
            }

            // A non-success code on a type other than ErrorResponse throws here with an empty
            // message, because no body text is available.
            throw new ServerCommunicationException(string.Empty, HttpStatusCode.InternalServerError);
        }

        /// <summary>
        /// Async counterpart of GetKioskApiResult; it takes the HTTP response so that error results
        /// can include the body text.
        /// </summary>
        public static async Task<KioskApiResult<T>> GetKioskApiResultAsync<T>(
            this HttpResponseMessage response,
            T data, CancellationToken token = default)
            where T : BaseApiResponse
        {
            var kioskApiResult = await response.GetBaseKioskApiResultAsync(data, token);

            var result = new KioskApiResult<T>(kioskApiResult);

            if (!result.Error)
            {
                result.Data = data;
            }

            return result;
        }

        public static async Task<KioskApiResult> GetBaseKioskApiResultAsync(
            this HttpResponseMessage response,
            BaseApiResponse responseData,
            CancellationToken token = default)
        {
            if (responseData.ResponseCode == (int)ApiStatusCode.Ok)
            {
                return new KioskApiResult
                {
                    Error = false
                };
            }

            if (responseData is ErrorResponse exception)
            {
                // Error results keep the full body text in RawResponse, alongside the server's
                // message and code.
                return new KioskApiResult
                {
                    Error = true,
                    ErrorInfo = new KioskApiError
                    {
                        Message = exception.Message,
                        StatusCode = (ApiStatusCode)exception.ResponseCode,
                        RawResponse = await response.Content.ReadAsStringAsync(token)
                    }
                };
            }

            // A reply that is neither a success nor an ErrorResponse throws with the body text,
            // always reported as InternalServerError whatever the real HTTP status was.
            var content = await response.Content.ReadAsStringAsync(token);

            throw new ServerCommunicationException(content, HttpStatusCode.InternalServerError);
        }

        #region private

        private static HttpRequestMessage CreateRequest(
            string baseUrl,
            HttpMethod httpMethod,
            Dictionary<string, string>? queryParams = null,
            Dictionary<string, string>? headers = null)
        {
            // AddQueryString encodes each pair and joins it with ? or &, depending on the URL; for
            // example, "/items" with id=5 gives "/items?id=5".
            var requestUrl = queryParams != null
                ? QueryHelpers.AddQueryString(baseUrl, queryParams)
                : baseUrl;

            var request = new HttpRequestMessage(httpMethod, requestUrl);

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            return request;
        }

        public static async Task<HttpResponseMessage> SendRequestAsync(
            this HttpClient httpClient,
            HttpRequestMessage request,
            CancellationToken token = default)
        {
            var response = await httpClient.SendAsync(request, token);
            // Throws for any status outside 200–299, so callers never read the body of a failed
            // reply.
            response.EnsureSuccessStatusCode();
            return response;
        }

        #endregion
    }
}
