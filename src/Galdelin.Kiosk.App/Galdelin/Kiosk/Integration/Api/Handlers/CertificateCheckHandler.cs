/*
 * Fails a request before it is sent when no certificate is available, neither loaded in the shared
 * accessor nor attached to the request as an override, unless the request goes without authorization
 * (the service menu's request for the kiosk's first certificate). The CertificateNotLoadedException it throws
 * is the one type that ErrorRequestHandler does not count as a server failure, so a missing
 * certificate does not switch the server address.
 */
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Modules.Connection.Extensions;
using Galdelin.Kiosk.Processing.Certificates.Common.Exceptions;
using Interfaces.Certificates;

namespace Galdelin.Kiosk.Integration.Api.Handlers
{
	/// <summary>
	/// Обробник для перевірки наявності сертифіката перед виконанням запиту.
	/// </summary>
	public class CertificateCheckHandler : DelegatingHandler
	{
		private readonly ICertificateAccessor _certificateAccessor;
		protected bool HasCertificate => _certificateAccessor.HasCertificate;

		/// <summary>
		/// Конструктор.
		/// </summary>
		public CertificateCheckHandler(ICertificateAccessor certificateAccessor)
		{
			_certificateAccessor = certificateAccessor;
		}

		/// <summary>
		/// Перевіряє наявність сертифіката й виконує запит.
		/// </summary>
		protected override async Task<HttpResponseMessage> SendAsync(
			HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			if (!HasCertificate && !request.HasOverrideCertificate() && !request.IgnoreAuth())
			{
				throw new CertificateNotLoadedException("Неможливо здійснити запит. Відсутній сертифікат!");
			}

			return await base.SendAsync(request, cancellationToken);
		}
	}
}
