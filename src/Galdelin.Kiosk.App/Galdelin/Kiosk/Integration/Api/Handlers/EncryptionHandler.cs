/*
 * On requests that are not HTTPS, looks up per-endpoint encryption settings stored as a kiosk
 * property. When an entry matches the URI, it can wrap the body as base64 DSTU 7624 ciphertext
 * inside a JSON object, and it can ask the server to encrypt its reply, which is then decrypted.
 * HTTPS requests, requests without a URI, and all requests while IsEnabled is false pass through
 * unchanged. Marker headers record what was done, so a request that already carries them is not
 * encrypted or flagged twice. The request's override certificate is passed to both encryption and
 * decryption.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Galdelin.Kiosk.Integration.Api.Encryption;
using Galdelin.Kiosk.Modules.Connection.Extensions;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Utilities.Common;

namespace Galdelin.Kiosk.Integration.Api.Handlers
{
	public class EncryptionHandler : DelegatingHandler
	{
		public const string IsEncryptedRequestHeader = "IsEncryptedRequest";
		public const string EncryptResponseHeader = "EncryptResponse";
		private readonly IDBKioskProperties _kioskProperties;
		/// <summary>
		/// Static, so switching it off affects every handler instance at once.
		/// </summary>
		public static bool IsEnabled { get; set; } = true;

		public EncryptionHandler(IDBKioskProperties kioskProperties)
		{
			_kioskProperties = kioskProperties;
		}

		protected override async Task<HttpResponseMessage> SendAsync(
			HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			var encryption = await GetEncryptionAsync(request, cancellationToken);

			if (encryption is null)
			{
				return await base.SendAsync(request, cancellationToken);
			}

			if (encryption.EncryptRequest && request.Content is not null && !request.Headers.Contains(IsEncryptedRequestHeader))
			{
				await EncryptContentAsync(request, cancellationToken);
				request.Headers.Add(IsEncryptedRequestHeader, bool.TrueString);
			}

			if (encryption.EncryptResponse && !request.Headers.Contains(EncryptResponseHeader))
			{
				request.Headers.Add(EncryptResponseHeader, bool.TrueString);
			}

			var response = await base.SendAsync(request, cancellationToken);
			// Whether to decrypt depends on the endpoint setting, not on the headers the response
			// carries.
			return encryption.EncryptResponse
				? await response.DecryptResponseAsync(request.GetOverrideCertificate())
				: response;
		}

		private async Task<EndpointEncryption> GetEncryptionAsync(
			HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			// Null means no encryption. The settings string is read again on every plain request,
			// so changes take effect without a restart.
			if (!IsEnabled || request.RequestUri is null || request.RequestUri.Scheme == Uri.UriSchemeHttps)
			{
				return null;
			}

			var settingsString = await _kioskProperties.GetKioskPropertyAsync(KioskPropertyKeys.EncryptionSettings, cancellationToken);
			return EndpointsEncryptionSettings.Parse(settingsString)
				.Find(request.RequestUri);
		}

		private static async Task EncryptContentAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var bytesToEncrypt = await request.Content!
				.ReadAsByteArrayAsync(cancellationToken);
			if (!CertificatesHelper.EncryptDSTU7624(
				    bytesToEncrypt,
				    out var encryptedBytes,
				    request.GetOverrideCertificate()))
			{
				// A failed encryption stops the request instead of sending the plain body.
				throw new InvalidOperationException("Не вдалося зашифрувати запит");
			}

			var encryptedRequest = new EncryptedRequest
			{
				Data = Convert.ToBase64String(encryptedBytes),
			};
			request.Content = new StringContent(
				JsonConvert.SerializeObject(encryptedRequest),
				Encoding.UTF8,
				"application/json");
		}
	}
}
