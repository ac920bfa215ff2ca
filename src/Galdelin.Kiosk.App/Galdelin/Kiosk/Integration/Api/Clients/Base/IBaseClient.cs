/*
 * The request helpers every typed API client offers on top of its HttpClient (BaseClient).
 */
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses;

namespace Galdelin.Kiosk.Integration.Api.Clients.Base
{
    /// <summary>
    /// Every helper takes the target URL first and optional headers and a cancellation token last.
    /// </summary>
    public interface IBaseClient
    {
        /// <summary>
        /// The only helper with no constraint on TResponse, so it can read a reply of any shape,
        /// such as a plain list.
        /// </summary>
        Task<TResponse> GetAsync<TResponse>(string baseUrl, Dictionary<string, string> queryParams = null,
            Dictionary<string, string> headers = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// TResponse must derive from BaseApiResponse, which carries the ResponseCode that decides
        /// between the result's data and its error information.
        /// </summary>
        Task<KioskApiResult<TResponse>> GetAndCheckResponseAsync<TResponse>(string baseUrl, Dictionary<string, string> queryParams = null,
            Dictionary<string, string> headers = null, CancellationToken cancellationToken = default)
            where TResponse : BaseApiResponse;

        /// <summary>
        /// TResponse appears only in the return type, so callers name both type arguments: the
        /// reply type first, then the request type.
        /// </summary>
        Task<KioskApiResult<TResponse>> PostAndCheckResponseAsync<TResponse, TRequest>(string baseUrl, TRequest requestData,
            Dictionary<string, string> headers = null, CancellationToken cancellationToken = default)
            where TResponse : BaseApiResponse;

        /// <summary>
        /// Returns the bare reply like GetAsync, yet keeps the BaseApiResponse constraint of the
        /// checked variants.
        /// </summary>
        Task<TResponse> PostAsync<TResponse, TRequest>(string baseUrl, TRequest requestData,
            Dictionary<string, string> headers = null, CancellationToken cancellationToken = default)
            where TResponse : BaseApiResponse;
    }
}
