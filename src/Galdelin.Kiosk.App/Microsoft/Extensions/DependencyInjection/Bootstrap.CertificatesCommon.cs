/*
 * Registers the certificate accessor, importer and terminal-id accessor as singletons, so each
 * container shares one instance and TerminalIdAccessor keeps its cached id for the app's lifetime.
 * The terminal-id accessor also runs as a hosted service, which logs the id when the host starts.
 */
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Interfaces.Certificates;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddCertificatesCommon(this IServiceCollection services)
        {
            return services
                .AddSingleton<ICertificateAccessor, CertificateAccessor>()
                .AddSingleton<ICertificateImporter, CertificateImporter>()
                .AddSingleton<ITerminalIdAccessor, TerminalIdAccessor>()
                .AddHostedService(sp => sp.GetRequiredService<ITerminalIdAccessor>());
        }
    }
}
