/*
 * Classifies each response to track which server address is healthy. A status in the accepted
 * list, which includes 400 and 401, means the server answered: the current address is marked good
 * and LastOnline is set. Any other status, or any exception other than
 * CertificateNotLoadedException, marks the address failed and switches to another. A 400 body is
 * also parsed as an ErrorResponse and its code passed to ApiErrorsHandler, which can, for example,
 * resync the clock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Processing.Certificates.Common.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;
using Polly.Contrib.DuplicateRequestCollapser;

namespace Galdelin.Kiosk.Integration.Api.Handlers
{
	/// <summary>
	/// Обробича запитів
	/// </summary>
	public class ErrorRequestHandler : DelegatingHandler
    {
	    /// <summary>
	    /// Includes 400 and 401 because the server itself replied. Any status not listed here, such
	    /// as 404 or 500, triggers a switch of address.
	    /// </summary>
	    private static readonly List<HttpStatusCode> SuccessStatusCodes = new()
	    {
		    HttpStatusCode.OK,
		    HttpStatusCode.Created,
		    HttpStatusCode.Accepted,
		    HttpStatusCode.NoContent,
		    HttpStatusCode.PartialContent,
		    HttpStatusCode.Ambiguous,
		    HttpStatusCode.Moved,
		    HttpStatusCode.Found,
		    HttpStatusCode.NotModified,
		    HttpStatusCode.Unauthorized,
		    HttpStatusCode.BadRequest

		    // Тут не додаю http коди які повертаються при недоступному АПІ
		    // в той випадку Kiosk має "впасти по таймауту" і перейти на інший API
	    };
	    private readonly ILogger<ErrorRequestHandler> Logger;
        private readonly ApiErrorsHandler _errorHandlers;
        protected readonly IApiClientUrlService _apiClientUrlService;

		/// <summary>
		/// Конструктор.
		/// </summary>
		public ErrorRequestHandler(ILogger<ErrorRequestHandler> logger, IApiClientUrlService apiClientUrlService, ApiErrorsHandler errorHandlers)
		{
			Logger = logger;
			_apiClientUrlService = apiClientUrlService;
			_errorHandlers = errorHandlers;
		}

		/// <summary>
		/// Обробка запитів на обробку статус кодів
		/// </summary>
		protected override async Task<HttpResponseMessage> SendAsync(
			HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
            try
            {
	            var response = await base.SendAsync(request, cancellationToken);

				if (SuccessStatusCodes.Contains(response.StatusCode))
				{
				    _apiClientUrlService.ChangeCurrentAddressStatus(isReachable: true);
                    // Local time, so LastOnline follows the kiosk clock, which may itself be out
                    // of sync.
                    _apiClientUrlService.LastOnline = DateTime.Now;

                    if (response.StatusCode == HttpStatusCode.BadRequest)
				    {
					    await OnBadRequestHandler(response);
				    }

                    return response;
                }
				else
				{
					// The failed response is still returned to the caller; only the address state
					// changes.
					OnErrorHandler(response);
					return response;
				}
            }
			catch (Exception e)
			{
				// The exception is rethrown in both cases; only the failover is skipped for a
				// missing certificate.
				if (e is not CertificateNotLoadedException)
					OnErrorHandler(null);

				throw;
			}
		}

		private void OnErrorHandler(HttpResponseMessage response)
		{
			if (response?.RequestMessage?.RequestUri is not null)
				Logger.LogWarning(response?.RequestMessage?.RequestUri?.ToString());

            _apiClientUrlService.ChangeCurrentAddressStatus(isReachable: false);
			_apiClientUrlService.ChangeActiveAddress();
		}

		private async Task OnBadRequestHandler(HttpResponseMessage response)
		{
			try
			{
				var str = await response.Content.ReadAsStringAsync();
				var res = JsonConvert.DeserializeObject<ErrorResponse>(str);
				// A body that fails to parse is logged and ignored, so a malformed 400 still
				// reaches the caller unchanged.
				_errorHandlers.HandleError((ApiStatusCode)res.ResponseCode);
			}
			catch (Exception e)
			{
				Logger.LogError(e, e.Message);
			}
		}
	}
}
