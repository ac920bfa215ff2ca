using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Processing.Certificates.Common.Helpers;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Interfaces.Certificates;
using Microsoft.Extensions.Logging.Abstractions;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>
/// The kiosk's client certificate as the service menu gets it: a signing request, the bundle the
/// processing server issues for it, the private key joined in, the import into the user's kiosk
/// store and the terminal id read back, through the services the program's start registers.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class CertificatesTests : IDisposable
{
    private readonly WebApplication _app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));

    public void Dispose()
    {
        CertificateStoreCollection.Clear(_app.Services.GetRequiredService<ICertificateAccessor>());
        ((IDisposable)_app).Dispose();
    }

    [Fact]
    public void Issued_certificate_is_imported_with_its_key_and_gives_the_terminal_id()
    {
        var importer = _app.Services.GetRequiredService<ICertificateImporter>();
        var accessor = _app.Services.GetRequiredService<ICertificateAccessor>();
        var terminalId = _app.Services.GetRequiredService<ITerminalIdAccessor>();
        Assert.Null(terminalId.TerminalId);

        byte[] pfx = CertificateStoreCollection.IssueKioskBundle(42);
        X509Certificate2 imported = importer.Import(pfx, "42");
        accessor.NewCertificateImported();

        Assert.True(imported.HasPrivateKey);
        Assert.Equal(imported.Thumbprint, accessor.Certificate.Thumbprint);
        Assert.True(accessor.Certificate.HasPrivateKey);
        Assert.Equal(42, terminalId.TerminalId);
        using var root = new X509Store("City24Root", StoreLocation.CurrentUser);
        root.Open(OpenFlags.ReadOnly);
        Assert.Contains(root.Certificates, c => c.Subject == "CN=Kiosk test CA");
    }

    [Fact]
    public void Bundle_opened_with_a_wrong_password_leaves_the_kiosk_store_as_it_was()
    {
        var importer = _app.Services.GetRequiredService<ICertificateImporter>();
        var accessor = _app.Services.GetRequiredService<ICertificateAccessor>();

        byte[] pfx = CertificateStoreCollection.IssueKioskBundle(7);
        string before = accessor.Certificate?.Thumbprint;

        Assert.ThrowsAny<CryptographicException>(() => importer.Import(pfx, "8"));
        accessor.NewCertificateImported();
        Assert.Equal(before, accessor.Certificate?.Thumbprint);
    }

    [Theory]
    [InlineData("CN=Terminal№15, O=Garvifen Inc., S=KIEV, C=UA", 15)]
    [InlineData("O=Garvifen Inc., CN=terminal№ 301", 301)]
    [InlineData("CN=Kiosk15, O=Garvifen Inc.", null)]
    [InlineData("CN=Terminal№X1", null)]
    public void Terminal_id_is_read_from_the_subjects_common_name(string subject, int? expected)
    {
        Assert.Equal(expected, _app.Services.GetRequiredService<ITerminalIdAccessor>().FromSubject(subject));
    }
}

/// <summary>
/// The certificate stores of the user and the accessor's cached certificate are per process: the
/// tests that touch them run one after another and take out what their test CA (or the
/// processing stand-in's) issued.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class CertificateStoreCollection
{
    public const string Name = "Certificate stores";

    /// <summary>
    /// What the processing server answers for a kiosk's signing request: a PKCS#12 bundle, locked
    /// with the kiosk id, holding its CA as "Root" and the issued certificate under the request's
    /// subject. The private key is joined in by the program's own helper.
    /// </summary>
    public static byte[] IssueKioskBundle(int kioskId)
    {
        var generator = new RsaKeyPairGenerator();
        generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
        AsymmetricCipherKeyPair caKeys = generator.GenerateKeyPair();
        var authority = new CertificateAuthority(caKeys, "Kiosk test CA");
        var root = authority.IssueCertificate(CertificateSigningRequestHelper.GenerateCSR(caKeys, new X509Name("CN=Kiosk test CA")));

        CSR csr = CertificateSigningRequestHelper.GenerateCSR(kioskId);
        var issued = authority.IssueCertificateFromPem(csr.CsrPem);

        Pkcs12Store bundle = new Pkcs12StoreBuilder().Build();
        bundle.SetCertificateEntry("Root", new X509CertificateEntry(root));
        bundle.SetCertificateEntry(csr.x509Name.ToString(), new X509CertificateEntry(issued));
        using var stream = new MemoryStream();
        bundle.Save(stream, kioskId.ToString().ToCharArray(), new SecureRandom());
        return stream.ToArray().AddPrivateKeyToCertificate(kioskId.ToString(), csr);
    }

    /// <summary>
    /// The kiosk's certificate put in its store, and the accessor told, as the certificate commands
    /// do: a certificate an earlier test's kiosk read and kept is not used for this one.
    /// </summary>
    public static X509Certificate2 ImportKiosk(int kioskId)
    {
        X509Certificate2 certificate = Certificates.ImportFromPFX(IssueKioskBundle(kioskId), kioskId.ToString());
        new CertificateAccessor(NullLogger<CertificateAccessor>.Instance).NewCertificateImported();
        return certificate;
    }

    public static void Clear(ICertificateAccessor accessor)
    {
        foreach (string name in new[] { "Galdelin", "City24Root" })
        {
            using var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.RemoveRange(store.Certificates.Find(X509FindType.FindByIssuerName, "Kiosk test CA", false));
            store.RemoveRange(store.Certificates.Find(X509FindType.FindByIssuerName, "Processing stand-in CA", false));
        }
        accessor.NewCertificateImported();
    }
}
