/*
 * Sends one mail through MailKit. Without settings from the caller it asks the processing server
 * for the kiosk's SMTP settings (Setting/SmtpClient) on every send. The sender is the SMTP user,
 * the address may hold several recipients (comma or semicolon separated), the body goes as the
 * HTML the callers give (the service menu's encashment check), and a file path adds that file as an
 * attachment. Login happens only when the settings carry a user and password.
 */
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Garvifen.BusinessObjects;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Logging;
using MimeKit;

namespace Galdelin.Kiosk.Services.Implementations;

public class MailKitEmailService(ILogger<MailKitEmailService> logger, IUpdatesApiClient updatesApiClient) : IEmailService
{
    public async Task SendEmailAsync(string toAddress, string subject, string body, string filePath = null,
        SmtpSettings settings = null, CancellationToken ct = default)
    {
        settings ??= await updatesApiClient.GetSMTPSettingsAsync(ct);
        if (string.IsNullOrEmpty(settings?.Host))
        {
            throw new InvalidOperationException("Не задано SMTP сервер для відправки пошти.");
        }

        var message = new MimeMessage();
        message.From.Add(new MailboxAddress(settings.Username, settings.Username));
        message.To.AddRange(toAddress.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(MailboxAddress.Parse));
        message.Subject = subject;
        var builder = new BodyBuilder { HtmlBody = body };
        if (!string.IsNullOrEmpty(filePath))
        {
            await builder.Attachments.AddAsync(filePath, ct);
        }
        message.Body = builder.ToMessageBody();

        using var client = new SmtpClient();
        await client.ConnectAsync(settings.Host, settings.Port,
            settings.Ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTlsWhenAvailable, ct);
        if (!string.IsNullOrEmpty(settings.Username) && !string.IsNullOrEmpty(settings.Password))
        {
            await client.AuthenticateAsync(settings.Username, settings.Password, ct);
        }
        await client.SendAsync(message, ct);
        await client.DisconnectAsync(true, ct);
        logger.LogInformation("Лист \"{Subject}\" відправлено на {Address}", subject, toAddress);
    }
}
