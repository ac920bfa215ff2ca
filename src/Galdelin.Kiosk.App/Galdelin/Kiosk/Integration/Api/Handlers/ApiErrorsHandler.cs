/*
 * Maps an API status code, parsed from an error response, to a recovery action. Only
 * InvalidKioskTime is registered; it asks the remote controller to resync the kiosk clock and logs
 * on success. Codes without an entry are ignored.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;
using Interfaces;
using Galdelin.Kiosk.Utilities.Common.DI;

namespace Galdelin.Kiosk.Integration.Api.Handlers
{
	public class ApiErrorsHandler
	{
		private readonly ILogger<ApiErrorsHandler> Logger;
		private IRemoteController _remoteController;
		/// <summary>
		/// Resolved from the dependency container on first use, not in the constructor.
		/// </summary>
		private IRemoteController RemoteController => _remoteController ?? (_remoteController = DependencyManager.Resolve<IRemoteController>());

		private readonly Dictionary<ApiStatusCode, Action> _errorHandlers = new();

		public ApiErrorsHandler(ILogger<ApiErrorsHandler> logger)
		{
			_errorHandlers[ApiStatusCode.InvalidKioskTime] = InvalidKioskTime;
			Logger = logger;
		}

		public void HandleError(ApiStatusCode statusCode)
		{
			if (!_errorHandlers.ContainsKey(statusCode))
				return;

			_errorHandlers[statusCode]();
		}

		private void InvalidKioskTime()
		{
			RemoteController.SyncUpdateTime(delegate
			{
				Logger.LogInformation("Час успішно синхронізовано.");
			});
		}
	}
}
