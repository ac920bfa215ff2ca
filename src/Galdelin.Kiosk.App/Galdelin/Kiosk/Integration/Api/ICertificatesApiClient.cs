/*
 * Certificate calls to the server: the two generate methods return raw bytes, while sending the
 * payment sign key returns nothing; cancellation is optional throughout.
 */
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.Certificates;

namespace Galdelin.Kiosk.Integration.Api
{
    public interface ICertificatesApiClient
    {
        Task<byte[]> GenerateAsync(CertificateGenerationArgs args, CancellationToken token = default);
        Task<byte[]> GenerateRemoteAsync(CertificateGenerationArgs args, CancellationToken token = default);
        Task SendPaymentSignKeyAsync(PaymentSignCertificateArgs args, CancellationToken token = default);
    }
}
