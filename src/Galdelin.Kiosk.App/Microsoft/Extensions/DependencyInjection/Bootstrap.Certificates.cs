/*
 * Registers the payment signing part: the database key provider (the certificate's serial through
 * AES), the payment signing key manager and the hosted service that checks the signing key once
 * when the host starts. The certificates repository (034) and the certificates API client (024)
 * are registered by their own parts.
 */
using AESCrypto;
using Galdelin.Kiosk.Data.Repository.Certificates;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Certificates;
using Galdelin.Kiosk.Processing.Certificates;
using Interfaces.Certificates;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Galdelin.Kiosk.Processing.Certificates.HostedServices;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddCertificates(this IServiceCollection services)
        {
            services.AddSingleton<AES>();
            services.AddSingleton<IDbCryptoProvider, DbCryptoProvider>();
            services.AddSingleton<ICertificateManager, CertificateManager>();
            services.AddHostedService<CertificatesHostedSerivce>();
            return services;
        }
    }
}
