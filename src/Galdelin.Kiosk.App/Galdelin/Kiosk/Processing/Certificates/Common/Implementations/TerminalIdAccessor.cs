/*
 * Provides the terminal id parsed from the kiosk certificate's subject, computes it on the first
 * read and keeps it per instance, and logs it when the host starts. The parsing mirrors the static
 * helper, but it returns null instead of -1 and never throws on a non-numeric id.
 */
using Galdelin.Kiosk.Processing.Certificates.Common.Exceptions;
using Interfaces.Certificates;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Certificates.Common.Implementations
{
    internal class TerminalIdAccessor : ITerminalIdAccessor, IHostedService
    {
        private readonly ILogger<TerminalIdAccessor> _logger;
        private readonly ICertificateAccessor _certificateAccessor;
        private readonly object _createLocker = new object();
        private int? _terminalId;


        public TerminalIdAccessor(ILogger<TerminalIdAccessor> logger
            , ICertificateAccessor certificateAccessor)
        {
            _logger = logger;
            _certificateAccessor = certificateAccessor;
        }

        public int? TerminalId
        {
            get
            {
                // A null result is not cached, so until a certificate with a valid CN exists,
                // every read parses again under the lock.
                if (!_terminalId.HasValue)
                    lock (_createLocker)
                    {
                        if (!_terminalId.HasValue)
                        {
                            _terminalId = FromCertificate(_certificateAccessor.Certificate);
                        }
                    }

                return _terminalId;
            }
        }

        public int? FromCertificate(X509Certificate2 certificate)
        {
            var subject = certificate?.Subject;

            return FromSubject(subject);
        }

        public int? FromSubject(string subject)
        {
            const string paramSubjectTerminalName = "CN";

            // The name and value come back trimmed and uppercased, so a subject CN of Terminal№42
            // matches the uppercase prefix, and the digits 42 parse to 42.
            var valueTerminalName = GetParameter(subject, paramSubjectTerminalName);

            if (valueTerminalName != null)
            {
                const string prefix = "TERMINAL№";

                if (valueTerminalName.StartsWith(prefix))
                {
                    var valueTerminalId = valueTerminalName.Substring(prefix.Length);
                    if (int.TryParse(valueTerminalId, out var terminalId))
                    {
                        return terminalId;
                    }
                }
            }

            // For the nullable int, default is null. It is returned when the subject is missing,
            // there is no CN, the prefix is wrong or the digits do not parse.
            return default;
        }



        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Reading TerminalId here forces the certificate to load at startup; a null id prints
            // as nothing after the sign.
            _logger.LogInformation($"Терміналу присвоєно #{TerminalId}");

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        private string GetParameter(string subject, string nameParameter)
        {
            if (subject == null)
            {
                return null;
            }

            // Returns the first comma-separated field whose name equals nameParameter exactly
            // after uppercasing. Fields that do not contain exactly one equals sign are dropped.
            return subject
                .Split(',')
                .Select(item => item.Split('='))
                .Where(items => items.Length == 2)
                .Select(items => (name: items[0].Trim().ToUpperInvariant()
                    , value: items[1].Trim().ToUpperInvariant())
                )
                .Where(t => t.name == nameParameter)
                .Select(t => t.value)
                .FirstOrDefault();
        }
    }
}
