/*
 * Sends one email, optionally attaching a file; SmtpSettings may be passed as null.
 */
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Interfaces.KioskServices;

public interface IEmailService
{
    Task SendEmailAsync(string toAddress, string subject, string body, string filePath = null, SmtpSettings settings = null, CancellationToken ct = default);
}
