/*
 * Exposes the current certificate and whether one exists, and takes notice of a newly imported
 * one.
 */
using System.Security.Cryptography.X509Certificates;

namespace Interfaces.Certificates
{
	public interface ICertificateAccessor
	{
		X509Certificate2 Certificate { get; }

		bool HasCertificate { get; }

		void NewCertificateImported(X509Certificate2 certificate = null);
	}
}
