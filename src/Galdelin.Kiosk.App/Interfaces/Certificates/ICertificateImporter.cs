/*
 * Builds an X509Certificate2 from raw bytes and a password.
 */
using System.Security.Cryptography.X509Certificates;

namespace Interfaces.Certificates
{
	public interface ICertificateImporter
	{
		X509Certificate2 Import(byte[] rawData, string password);
	}
}
