/*
 * Adds a fixed User-Agent value to requests that do not already set one, and leaves any value set
 * by the caller in place.
 */
namespace Galdelin.Kiosk.Integration.Api.Handlers
{
	/// <summary>
	/// Обробник для додавання заголовка User-Agent до запитів.
	/// </summary>
	public class UserAgentRequestHandler : DelegatingHandler
	{
		private const string UserAgentHeader = "User-Agent";
		/// <summary>
		/// Додає заголовок User-Agent до запиту, якщо він відсутній.
		/// </summary>
		protected override Task<HttpResponseMessage> SendAsync(
			HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			if (!request.Headers.Contains(UserAgentHeader))
			{
				// Every kiosk sends the same constant string.
				request.Headers.Add(UserAgentHeader, "RestSharp");
			}

			return base.SendAsync(request, cancellationToken);
		}
	}
}
