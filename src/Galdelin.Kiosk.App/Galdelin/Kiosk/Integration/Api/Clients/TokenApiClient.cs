/*
 * Gets a short access token from the central server, proving the terminal's identity with its
 * loaded certificate. GetTokenAsync builds a user name from the terminal id and a password from
 * the certificate's serial number. It encrypts that request with the certificate and posts the
 * result to the token endpoint. A certificate must be loaded beforehand; without one the call
 * fails before any network traffic.
 */
using System;
using System.Threading.Tasks;
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Processing.Certificates.Common.Exceptions;
using Galdelin.Kiosk.Integration.Api.Encryption;
using Interfaces.Certificates;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using System.Net.Http;
using System.Threading;
using Galdelin.Kiosk.Integration.Api.Extensions;
using HttpClientExtensions = System.Net.Http.Json.HttpClientJsonExtensions;

namespace Galdelin.Kiosk.Integration.Api.Clients;

internal class TokenApiClient : BaseClient, ITokenApiClient
{
    private readonly ICertificateAccessor _certificateAccessor;
    private readonly ITerminalIdAccessor _terminalIdAccessor;
    private readonly IAesEncryptor _aesEncryptor;

    public TokenApiClient(
        IServiceProvider serviceProvider,
        IHttpClientFactory httpClientFactory,
        IApiClientUrlService apiClientUrlService,
        HttpClient httpClient,
        ICertificateAccessor certificateAccessor,
        IAesEncryptor aesEncryptor,
        ITerminalIdAccessor terminalIdAccessor,
        ILogger<TokenApiClient> logger)
        : base(serviceProvider,
            httpClientFactory,
            apiClientUrlService,
            httpClient)
    {
        _certificateAccessor = certificateAccessor;
        _aesEncryptor = aesEncryptor;
        _terminalIdAccessor = terminalIdAccessor;
    }

    protected override Type ClientInterfaceType => typeof(ITokenApiClient);

    public async Task<ShortToken> GetTokenAsync(CancellationToken cancellationToken = default)
    {
        // Checked first, so a call cancelled in advance throws OperationCanceledException before
        // the certificate is read or anything is sent.
        cancellationToken.ThrowIfCancellationRequested();

        var certificate = _certificateAccessor.Certificate;
        if (certificate == null)
        {
            throw new CertificateNotLoadedException("Сертифікат не завантажено. Отримання токена неможливе.");
        }

        // Interpolation turns the terminal id into a string, for example 1234 becomes "1234", and
        // the certificate serial number serves as the password.
        var tokenRequest = new TokenRequest
        {
            UserName = $"{_terminalIdAccessor.TerminalId}",
            Password = certificate.SerialNumber
        };

        // Only the encrypted form is posted; the plain TokenRequest goes nowhere else.
        var encryptedRequest = _aesEncryptor.Encrypt(tokenRequest, certificate);

        // The relative path "token" goes through a new UrlBuilder rather than GetUrl.
        var response = await HttpClient.PostAsJsonAsync(new UrlBuilder("token"), encryptedRequest, cancellationToken);
        var data = await response.ReadJsonAsync<ShortToken>(cancellationToken);

        return data;
    }
}
