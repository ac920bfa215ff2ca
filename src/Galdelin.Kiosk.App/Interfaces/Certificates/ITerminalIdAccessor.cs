using Microsoft.Extensions.Hosting;

using System.Security.Cryptography.X509Certificates;

namespace Interfaces.Certificates
{
	/// <summary>
	/// Service that provides the terminal id of the certificate.
	/// </summary>
	public interface ITerminalIdAccessor : IHostedService
	{
		/// <summary>
		/// Return the current terminal id, or null if there is none.
		/// </summary>
		int? TerminalId { get; }

		/// <summary>
		/// Parse the terminal id from the given X509 Certificate.
		/// </summary>
		int? FromCertificate(X509Certificate2 certificate);

		/// <summary>
		/// Parse the terminal id from a certificate subject string.
		/// </summary>
		int? FromSubject(string subject);
	}
}
