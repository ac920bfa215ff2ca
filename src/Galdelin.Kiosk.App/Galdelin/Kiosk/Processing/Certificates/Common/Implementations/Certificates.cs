/*
 * Static, non-injected counterpart of the importer, the accessor and the terminal-id parser. It
 * imports a bundle into the root and kiosk stores, reads and caches the kiosk certificate, and
 * pulls a numeric terminal id out of the subject's CN. The certificate and the id live in static
 * fields shared by the whole process. Loading the certificate also computes the id, and from then
 * on the id comes from the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Galdelin.Kiosk.Processing.Certificates.Common.Implementations
{
    public static class Certificates
    {
        private static X509Certificate2 _certificate;
        private static int _terminalId = -1;

        public static X509Certificate2 ImportFromPFX(byte[] rawData, string password)
        {
            X509Certificate2 importedCertificate = null;

            var certificateCollection = new X509Certificate2Collection();
            // The key flags differ from the injected importer: Exportable on macOS, and the
            // persisted user key set on every other platform.
            var keyStorageFlags = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? X509KeyStorageFlags.Exportable
                : X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet;

            certificateCollection.Import(rawData, password, keyStorageFlags);

            using var rootStore = new X509Store("City24Root", StoreLocation.CurrentUser);
            using var clientStore = new X509Store("Galdelin", StoreLocation.CurrentUser);

            rootStore.Open(OpenFlags.ReadWrite);
            clientStore.Open(OpenFlags.ReadWrite);

            foreach (var certificate in certificateCollection)
            {
                if (certificate.HasPrivateKey)
                {
                    // Each private-key certificate empties the kiosk store first, so the last one
                    // in the bundle wins.
                    clientStore.RemoveRange(clientStore.Certificates);
                    clientStore.Add(certificate);
                    importedCertificate = certificate;
                }
                else
                {
                    rootStore.Add(certificate);
                }
            }

            rootStore.Close();
            clientStore.Close();

            _certificate = null;
            _terminalId = -1;

            return importedCertificate;
        }

        private static void CacheTerminalId()
        {
            _terminalId = GetTerminalID((X509Certificate2)null);
        }

        public static X509Certificate2 Current => GetTerminalCertificate();

        public static X509Certificate2 GetTerminalCertificate()
        {
            if (_certificate != null)
            {
                return _certificate;
            }

            using var store = new X509Store("Galdelin", StoreLocation.CurrentUser);

            store.Open(OpenFlags.ReadOnly);

            // SingleOrDefault returns null for an empty store, which leaves the cache empty so the
            // store is read again on the next call. It throws if the store holds more than one
            // certificate.
            _certificate = store.Certificates.OfType<X509Certificate2>().SingleOrDefault();

            // Fills the cached terminal id from the certificate just loaded, so it has to run
            // after the assignment above.
            CacheTerminalId();

            store.Close();

            return _certificate;
        }

        public static int TerminalID => GetTerminalID((X509Certificate2)null);

        public static int GetTerminalID(X509Certificate2 cert = null)
        {
            var certificate = cert ?? _certificate;

            if (certificate != null)
            {
                return GetTerminalID(certificate.Subject);
            }

            return -1;
        }

        public static int GetTerminalID(string subject)
        {
            // Once an id is cached, it is returned for any subject passed in, so parsing only
            // happens while nothing is cached.
            if (_terminalId != -1)
            {
                return _terminalId;
            }

            const string paramSubjectTerminalName = "CN";

            if (string.IsNullOrEmpty(subject))
            {
                return -1;
            }

            var valueTerminalName = GetParameter(subject, paramSubjectTerminalName);

            if (valueTerminalName == null)
            {
                return -1;
            }

            if (!valueTerminalName.StartsWith("TERMINAL№"))
            {
                return -1;
            }

            // The prefix is nine characters long, so removing them leaves the digits. For example,
            // CN=Terminal№42 is uppercased to TERMINAL№42 and yields 42. If the remainder is not a
            // number, Convert throws.
            var terminalId = Convert.ToInt32(valueTerminalName.Remove(0, 9));

            return terminalId;
        }

        public static string GetParameter(string subject, string nameParameter)
        {
            if (subject != null)
            {
                // Fields are split on commas and equals signs with no handling of escapes, so a
                // field whose value contains an equals sign is skipped. Names and values are
                // trimmed and uppercased, so nameParameter must be passed in upper case to match,
                // and the first match wins.
                var fields = subject.Split(',');

                foreach (var item in fields)
                {
                    var TermValue = item.Split('=');

                    if (TermValue.Length == 2)
                    {
                        string term = TermValue[0].Trim().ToUpperInvariant();
                        string value = TermValue[1].Trim().ToUpperInvariant();

                        if (term == nameParameter)
                        {
                            return value;
                        }
                    }
                }

                return null;
            }

            return null;
        }

        public static string GetSerialFromKey(byte[] keyBytes)
        {
            using var sha256 = SHA256.Create();

            var hash = sha256.ComputeHash(keyBytes);
            
            // Takes the hex of the first 8 hash bytes with the dashes removed, which always gives
            // 16 uppercase hex characters.
            var serialNumber = BitConverter.ToString(hash, 0, 8).Replace("-", "");

            return serialNumber;
        }
    }
}
