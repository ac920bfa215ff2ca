/*
 * Lazily loads the kiosk certificate from the current user's kiosk store and caches it in a static
 * field, so every instance and thread sees one copy. Importers call NewCertificateImported to
 * replace that copy, and calling it with no argument clears it so the next read reloads from the
 * store.
 */
using Galdelin.Kiosk.Processing.Certificates.Common.Exceptions;
using Interfaces.Certificates;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Galdelin.Kiosk.Processing.Certificates.Common.Implementations
{
    internal class CertificateAccessor : ICertificateAccessor
    {
        private static X509Certificate2 _certificate;
        private static readonly object _createLocker = new object();
        private readonly ILogger _logger;

        public CertificateAccessor(ILogger<CertificateAccessor> logger)
        {
            this._logger = logger;
        }

        public bool HasCertificate => Certificate != null;

        public X509Certificate2 Certificate
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once a certificate is
                // loaded, and the inner test stops two threads from both opening the store. An
                // empty store leaves the field null, so the next read tries again. SingleOrDefault
                // throws if the store holds more than one certificate.
                if (_certificate == null)
                    lock (_createLocker)
                        if (_certificate == null)
                            using (var store = new X509Store(Constants.KioskStoreName, StoreLocation.CurrentUser))
                            {
                                store.Open(OpenFlags.ReadOnly);
                                _certificate = store.Certificates.SingleOrDefault();
                                
                                store.Close();
                            }

                return _certificate;
            }
        }

        public void NewCertificateImported(X509Certificate2 certificate = null)
        {
            lock (_createLocker)
                _certificate = certificate;
        }
    }
}
