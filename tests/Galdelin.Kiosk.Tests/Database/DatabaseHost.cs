using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Data.Repository;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.Providers;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using MediatR;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;

namespace Galdelin.Kiosk.Tests.Database;

/// <summary>
/// The kiosk as the program builds and starts it, on a kiosk.db of its own. The database's key comes
/// from the kiosk's certificate, which other tests (and other programs of this user) put in and take
/// out of the certificate store: these tests give the kiosk a certificate of their own while they
/// run, as the certificate commands do.
/// </summary>
public sealed class DatabaseHost : IAsyncLifetime
{
    public WebApplication App { get; private set; }

    public IMediator Mediator => App.Services.GetRequiredService<IMediator>();

    public string ConnectionString => App.Services.GetRequiredService<IDbConnectionStringProvider>().GetConnectionString();

    public static string DbPathOf(string connectionString) =>
        new SqliteConnectionStringBuilder(connectionString).DataSource["file:".Length..].Split('?')[0];

    public KioskDbContext Context() => App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();

    public static X509Certificate2 NewCertificate(string name)
    {
        using var rsa = RSA.Create(2048);
        return new CertificateRequest($"CN={name}", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
    }

    /// <summary>The kiosk's certificate from now on (null: the one in the store, if any).</summary>
    public static void UseCertificate(X509Certificate2 certificate) =>
        new CertificateAccessor(NullLogger<CertificateAccessor>.Instance).NewCertificateImported(certificate);

    public static WebApplication Build(params string[] extraArgs) =>
        Program.BuildApp([.. TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()), .. extraArgs]);

    public async Task InitializeAsync()
    {
        UseCertificate(NewCertificate("kiosk-db-tests"));
        App = Build();
        await App.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
        UseCertificate(null);
        SqliteConnection.ClearAllPools();
    }
}
