/*
 * Shows the details of the client certificate obtained from the certificate accessor. It lets the
 * operator go back or open the certificate generation page. On creation it reads the certificate
 * once and copies its fields into string reactive properties, formatting numbers and dates with
 * the invariant culture. If there is no certificate, every detail property keeps its empty-string
 * initial value. The logged-in operator's name follows the service menu context's UserLogin
 * stream.
 */
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;
using Interfaces.Certificates;
using Galdelin.Kiosk.Common.Interfaces.ServiceMenu;
using DotNetify;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Galdelin.Kiosk.Integration.Api;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu;

/// <summary>
/// Service menu certificate view model.
/// </summary>
[Timeoutable(300)]
public class ServiceMenuCertificateVM : ReactiveVM
{
    readonly ILogger<ServiceMenuCertificateVM> _logger;
    readonly IRouterContext _router;
    readonly IKeyboardContext _keyboardContext;

    readonly ICertificateAccessor _certificateAccessor;
    readonly ICertificateImporter _certificateImporter;
    readonly ICertificatesApiClient _certificatesApiClient;
    readonly ICertificateManager _certificateManager;

    /// <summary>
    /// Gets <see cref="ReactiveProperty{T}"/> which represents user login name.
    /// </summary>
    public ReactiveProperty<string> UserLoginName { get; }

    /// <summary>
    /// Gets certificate version.
    /// </summary>
    public ReactiveProperty<string> Version { get; } = new(string.Empty);

    /// <summary>
    /// Gets certificate's serial number.
    /// </summary>
    public ReactiveProperty<string> SerialNumber { get; } = new(string.Empty);

    /// <summary>
    /// Gets certificate's signature algorithm.
    /// </summary>
    public ReactiveProperty<string> Algorithm { get; } = new(string.Empty);

    /// <summary>
    /// Gets certificate issuer.
    /// </summary>
    public ReactiveProperty<string> Issuer { get; } = new(string.Empty);

    /// <summary>
    /// Gets not before date.
    /// </summary>
    public ReactiveProperty<string> NotBefore { get; } = new(string.Empty);

    /// <summary>
    /// Gets not after date.
    /// </summary>
    public ReactiveProperty<string> NotAfter { get; } = new(string.Empty);

    /// <summary>
    /// Gets subject.
    /// </summary>
    public ReactiveProperty<string> Subject { get; } = new(string.Empty);

    /// <summary>
    /// Gets public key.
    /// </summary>
    public ReactiveProperty<string> PublicKey { get; } = new(string.Empty);

    /// <summary>
    /// Gets SHA-1 hash.
    /// </summary>
    public ReactiveProperty<string> Thumbprint { get; } = new(string.Empty);

    /// <summary>
    /// Gets element which contains certificate has private key.
    /// </summary>
    public ReactiveProperty<string> HasPrivateKey { get; } = new(string.Empty);

    /// <summary>
    /// Gets certificate's status.
    /// </summary>
    public ReactiveProperty<string> CertStatus { get; } = new(string.Empty);

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceMenuCertificateVM"/> class.
    /// </summary>
    /// <param name="logger"><see cref="ILogger"/>.</param>
    /// <param name="serviceMenuContext"><see cref="IServiceMenuContext"/>.</param>
    /// <param name="inputFactory">Input factory.</param>
    /// <param name="router"><see cref="IRouterContext"/>.</param>
    /// <param name="keyboardContext"><see cref="IKeyboardContext"/>.</param>
    /// <param name="certificatesApiClient"><see cref="ICertificatesApiClient"/>.</param>
    /// <param name="certificateAccessor"><see cref="ICertificateAccessor"/>.</param>
    /// <param name="certificateImporter"><see cref="ICertificateImporter"/>.</param>
    /// <param name="certificateManager"><see cref="ICertificateManager"/>.</param>
    public ServiceMenuCertificateVM(ILogger<ServiceMenuCertificateVM> logger,
        IServiceMenuContext serviceMenuContext,
        IInputFactory inputFactory,
        IRouterContext router,
        IKeyboardContext keyboardContext,
        ICertificatesApiClient certificatesApiClient,
        ICertificateAccessor certificateAccessor,
        ICertificateImporter certificateImporter,
        ICertificateManager certificateManager)
    {
        _logger = logger;
        _router = router;
        _keyboardContext = keyboardContext;
        _certificatesApiClient = certificatesApiClient;

        // UserLoginName is a reactive property built over the context's UserLogin, so it reflects
        // that source rather than a copy taken once.
        UserLoginName = serviceMenuContext.UserLogin.ToReactiveProperty();

        _certificateAccessor = certificateAccessor;
        _certificateImporter = certificateImporter;
        _certificateManager = certificateManager;
    }
    /// <inheritdoc/>
    public override async Task OnCreatedAsync()
    {
        // The certificate is read only once, at creation. A certificate installed later shows up
        // only when the page is created again.
        var certificate = _certificateAccessor.Certificate;

        // When the accessor returns null, every detail property stays an empty string and base
        // creation still runs.
        if (certificate is not null)
        {
            // Get the certificate details.
            Version.Value = certificate.Version.ToString(CultureInfo.InvariantCulture);
            // SerialNumber and Thumbprint are the hexadecimal strings that X509Certificate2
            // exposes. Version is the X.509 version number, such as 3.
            SerialNumber.Value = certificate.SerialNumber;
            Algorithm.Value = certificate.SignatureAlgorithm.FriendlyName;
            Issuer.Value = certificate.Issuer;
            // The invariant culture gives these dates a fixed format that does not depend on the
            // kiosk's regional settings.
            NotBefore.Value = certificate.NotBefore.ToString(CultureInfo.InvariantCulture);
            NotAfter.Value = certificate.NotAfter.ToString(CultureInfo.InvariantCulture);
            Subject.Value = certificate.Subject;
            // The public key is shown as its algorithm's friendly name followed by the key size in
            // parentheses. For example, a 2048-bit RSA key gives "RSA (2048 біт)".
            PublicKey.Value = $"{certificate.PublicKey.Oid.FriendlyName} ({GetPublicKeySize(certificate)} біт)";
            Thumbprint.Value = certificate.Thumbprint;
            // HasPrivateKey is exposed as one of two fixed labels rather than as a bool.
            HasPrivateKey.Value = certificate.HasPrivateKey ? "Присутній" : "Відсутній";
        }

        // Base creation runs only after the properties are filled, so the first state the view
        // gets already holds the details.
        await base.OnCreatedAsync();
    }

    private static int GetPublicKeySize(X509Certificate2 certificate)
    {
        using AsymmetricAlgorithm key = (AsymmetricAlgorithm)certificate.GetRSAPublicKey()
            ?? (AsymmetricAlgorithm)certificate.GetDSAPublicKey()
            ?? certificate.GetECDsaPublicKey();
        return key?.KeySize ?? 0;
    }

    /// <summary>
    /// Action on clicking back button.
    /// </summary>
    public void OnBackClick()
    {
        _router.NavigateBack(true);
    }

    /// <summary>
    /// Action on click generation certificate button.
    /// </summary>
    public async Task OnGenerateCertificateButtonClick()
    {
        // This only routes to the generation page; no certificate work happens here.
        _router.Navigate("/service-menu/new-certificate");
    }
}
