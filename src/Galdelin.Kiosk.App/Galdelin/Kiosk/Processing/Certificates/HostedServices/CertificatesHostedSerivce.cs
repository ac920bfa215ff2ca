/*
 * Hosted service that runs the payment signing key check once when the host starts and does
 * nothing when it stops.
 */
using System.Threading.Tasks;
using Interfaces.Certificates;
using Microsoft.Extensions.Hosting;

namespace Galdelin.Kiosk.Processing.Certificates.HostedServices
{
    public class CertificatesHostedSerivce : IHostedService
    {
        protected readonly ICertificateManager _certificateManager;

        public CertificatesHostedSerivce(ICertificateManager certificateManager)
        {
            _certificateManager = certificateManager;
        }

        public async Task StartAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Runs synchronously and its result is ignored, so host startup waits for any key
            // generation and upload retries.
            _certificateManager.CheckService();
        }

        public async Task StopAsync(System.Threading.CancellationToken cancellationToken)
        {

        }
    }
}
