/*
 * Plain exception subclass offering an empty constructor and one that takes a message.
 */
using System;

namespace Galdelin.Kiosk.Processing.Certificates.Common.Exceptions
{
    public class CertificateNotLoadedException : Exception
    {
        public CertificateNotLoadedException()
        { }

        public CertificateNotLoadedException(string message)
            : base(message)
        { }
    }
}
