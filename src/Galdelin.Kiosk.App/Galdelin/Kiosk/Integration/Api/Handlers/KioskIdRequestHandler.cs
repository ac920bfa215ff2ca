/*
 * Stamps each request with the terminal id, looked up per request through the accessor, and with
 * the kiosk's local time, unless a kiosk id header is already present.
 */
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Modules.Connection.Extensions;
using Interfaces.Certificates;

namespace Galdelin.Kiosk.Integration.Api.Handlers
{
	/// <summary>
	/// Обробник для додавання ID кіоску до запитів.
	/// </summary>
	public class KioskIdRequestHandler : DelegatingHandler
	{
		private readonly ITerminalIdAccessor _terminalIdAccessor;
		private const string KioskIdHeader = "KioskId";
		private const string KioskLocalDateHeader = "KioskLocalDate";
		private const string DateTimeFormat = "yyyyMMddHHmmss";

		/// <summary>
		/// Конструктор.
		/// </summary>
		public KioskIdRequestHandler(ITerminalIdAccessor terminalIdAccessor)
		{
			_terminalIdAccessor = terminalIdAccessor;
		}

		/// <summary>
		/// Додає ID кіоску до заголовків запиту.
		/// </summary>
		protected override Task<HttpResponseMessage> SendAsync(
			HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			// Both headers are skipped when KioskId is already set, so a caller-set id also
			// suppresses the date header.
			if (!request.Headers.Contains(KioskIdHeader))
			{
				var id = request.GetTerminalId(_terminalIdAccessor);
				// Without an id, only the local date header is added.
				if (id.HasValue)
				{
					request.Headers.Add(KioskIdHeader, $"{id.Value}");
				}

				// Fourteen digits, from year down to seconds, in local time rather than UTC.
				request.Headers.Add(KioskLocalDateHeader, DateTime.Now.ToString(DateTimeFormat));
			}

			return base.SendAsync(request, cancellationToken);
		}
	}
}
