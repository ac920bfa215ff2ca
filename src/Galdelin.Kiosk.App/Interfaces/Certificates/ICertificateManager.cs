/*
 * Checks the payment-signing certificate and service, clears or generates sign keys, sends the
 * sign key, and signs a Payment into a string.
 */
using System.Security.Cryptography.X509Certificates;
using Garvifen.BusinessObjects.Payments;

namespace Interfaces.Certificates
{
	public interface ICertificateManager
	{
		bool CheckPaymentSignCertificate();

		bool CheckService();

		void ClearSignKeys();

		void GenerateNewKeys(X509Certificate2 certificate = null, bool throwException = false);

		bool SafeSendPaymentSignKey();

		bool SendPaymentSignKey();

		string SignPayment(Payment payment);
	}
}
