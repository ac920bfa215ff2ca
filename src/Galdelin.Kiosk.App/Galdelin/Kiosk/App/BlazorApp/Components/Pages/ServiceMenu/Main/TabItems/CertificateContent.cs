/*
 * Shows the installed certificate on a service menu tab. OnInitialized reads it once from the
 * accessor, checks its chain without revocation lookups and copies its fields into string
 * properties bound by the markup. If there is no certificate, every field keeps DefaultState. The
 * button turns off the menu's exit step and opens the new certificate page.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Interfaces.Certificates;
using Microsoft.AspNetCore.Components;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems;

public partial class CertificateContent : BaseMenuTab
{
    protected const string DefaultState = "Невідомо";

    [Inject] public ICertificateAccessor CertificateAccessor { get; set; } = null!;

    protected X509Certificate2? Certificate => CertificateAccessor.Certificate;

    public string Version { get; set; } = DefaultState;
    public string SerialNumber { get; set; } = DefaultState;
    public string Algorithm { get; set; } = DefaultState;
    public string Issuer { get; set; } = DefaultState;
    public string NotBefore { get; set; } = DefaultState;
    public string NotAfter { get; set; } = DefaultState;
    public string Subject { get; set; } = DefaultState;
    public string PublicKey { get; set; } = DefaultState;
    public string Thumbprint { get; set; } = DefaultState;
    public string HasPrivateKey { get; set; } = DefaultState;
    public string CertStatus { get; set; } = DefaultState;
    /// <summary>
    /// Adds the error CSS class to the status text in the markup.
    /// </summary>
    public bool IsCertStatusError { get; set; } = false;

    protected override void OnInitialized()
    {
        base.OnInitialized();

        X509Certificate2? certificate = Certificate;
        if (certificate != null)
        {
            // NoCheck skips revocation lookups, so a revoked certificate is not flagged.
            using X509Chain chain = new X509Chain()
            {
                ChainPolicy =
                {
                    RevocationMode = X509RevocationMode.NoCheck
                }
            };
            // The returned bool is ignored, and the result is judged from ChainStatus alone, where
            // an empty array means no problems were found.
            chain.Build(certificate);
            if (chain.ChainStatus.Length > 0)
            {
                // Messages are joined with no separator: statuses with the texts A and B give AB.
                var result = chain.ChainStatus
                    .Where(status => status.Status != X509ChainStatusFlags.NoError)
                    .Aggregate(string.Empty, (current, status) => current + status.StatusInformation);
                CertStatus = result;
                IsCertStatusError = true;
            }
            else
            {
                CertStatus = "Сертифікат дійсний";
            }

            // Конвертуємо дати до строкового представлення
            Version = certificate.Version.ToString(CultureInfo.InvariantCulture);
            SerialNumber = certificate.SerialNumber;
            Algorithm = certificate.SignatureAlgorithm.FriendlyName!;
            Issuer = certificate.Issuer;
            // NotBefore and NotAfter are local times, and the invariant format renders them as
            // MM/dd/yyyy HH:mm:ss.
            NotBefore = certificate.NotBefore.ToString(CultureInfo.InvariantCulture);
            NotAfter = certificate.NotAfter.ToString(CultureInfo.InvariantCulture);
            Subject = certificate.Subject;
            // For an RSA 2048 key this gives RSA (2048 біт).
            PublicKey = $"{certificate.PublicKey.Oid.FriendlyName} ({GetKeySize(certificate)?.ToString(CultureInfo.InvariantCulture) ?? DefaultState} біт)";
            Thumbprint = certificate.Thumbprint;
            HasPrivateKey = certificate.HasPrivateKey ? "Присутній" : "Відсутній";
        }
    }

    private static int? GetKeySize(X509Certificate2 certificate)
    {
        using AsymmetricAlgorithm? key = (AsymmetricAlgorithm?)certificate.GetRSAPublicKey()
            ?? (AsymmetricAlgorithm?)certificate.GetECDsaPublicKey()
            ?? certificate.GetDSAPublicKey();
        return key?.KeySize;
    }

    private async Task OnNewCertClickAsync()
    {
        // Both are set before navigation so that a later Exit on the main page returns early
        // instead of clearing the context and loading the default page.
        ClearContext = false;
        ServiceMenuContext.NeedExitFormMenu = false;
        UIManager.LoadServiceMenuNewCertificatePage();
    }
}
