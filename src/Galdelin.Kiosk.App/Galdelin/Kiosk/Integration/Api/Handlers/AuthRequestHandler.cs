/*
 * Unless a request is marked to skip auth, adds an auth token header and a base64 RSA signature of
 * the body before passing the request on. Headers that are already present are left alone, so a
 * caller can supply its own token or signature. The signing certificate is the request's override
 * certificate when one is attached, otherwise the shared one from the certificate accessor.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Modules.Connection.Extensions;
using Galdelin.Kiosk.Processing.Certificates.Common.Exceptions;
using Interfaces;
using Interfaces.Certificates;

namespace Galdelin.Kiosk.Integration.Api.Handlers
{
	/// <summary>
	/// Обробник для додавання авторизаційних заголовків.
	/// </summary>
	public class AuthRequestHandler : DelegatingHandler
	{
		private readonly IAuthTokenProvider _authTokenProvider;
		private readonly ICertificateAccessor _certificateAccessor;
		private const string SignatureHeader = "Sign";

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="authTokenProvider">Провайдер токенів авторизації</param>
		public AuthRequestHandler(IAuthTokenProvider authTokenProvider, ICertificateAccessor certificateAccessor)
		{
			_certificateAccessor = certificateAccessor;
			_authTokenProvider = authTokenProvider;
		}

		/// <summary>
		/// Додає до запиту підпис або токен авторизації за необхідності.
		/// </summary>
		protected override async Task<HttpResponseMessage> SendAsync(
			HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			if (!request.IgnoreAuth())
			{
				if (!request.Headers.Contains("City24Auth"))
				{
					var token = await _authTokenProvider.GetTokenAsync(cancellationToken);
					request.Headers.Add("City24Auth", token);
				}

				// Requests without a body, such as a plain GET, carry only the token.
				if (!request.Headers.Contains(SignatureHeader) && request.Content is not null)
				{
					var signature = await SignAsync(request, cancellationToken);
					request.Headers.Add(SignatureHeader, signature);
				}
			}

			return await base.SendAsync(request, cancellationToken);
		}

		private async Task<string> SignAsync(HttpRequestMessage request, CancellationToken token)
		{
			var certificate = request.TryGetOverrideCertificate(out var overrideCertificate) && overrideCertificate is not null
				? overrideCertificate
				: _certificateAccessor.Certificate;

			if (certificate is null)
			{
				throw new CertificateNotLoadedException();
			}

			var rsa = certificate.GetRSAPrivateKey();
			// A certificate loaded without its private key cannot sign, so the request fails here
			// rather than going out unsigned.
			if (rsa is null)
			{
				throw new ArgumentNullException($"Certificate {certificate} is expected to have RSA Private Key");
			}

			var httpContent = request.Content;
			// ReadAsByteArrayAsync buffers the content, so inner handlers can still read the body
			// after it has been signed.
			var bytesToSign = await httpContent!.ReadAsByteArrayAsync(token);
			var contentToSign = await httpContent.ReadAsStringAsync(token);
			// The signature covers exactly these bytes: SHA-1 hash, PKCS#1 v1.5 padding, then
			// base64 for the header.
			var signedBytes = rsa.SignData(bytesToSign, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);

			return Convert.ToBase64String(signedBytes);
		}
	}
}
