/*
 * Imports a password-protected certificate bundle. Each certificate that carries a private key
 * replaces the whole contents of the kiosk store, and every other certificate is added to the root
 * store. The method returns the last private-key certificate it saw, or null if the bundle had
 * none.
 */
using Interfaces.Certificates;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Galdelin.Kiosk.Processing.Certificates.Common.Implementations
{
    internal class CertificateImporter : ICertificateImporter
    {
        public X509Certificate2 Import(byte[] rawData, string password)
        {
            X509Certificate2 importedCertificate = null;

            var certificateCollection = new X509Certificate2Collection();
            // On Windows the key is persisted in the machine key set, so it outlives this process
            // and this collection; on other platforms only the exportable flag is used.
            var keyStorageFlags = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable
                : X509KeyStorageFlags.Exportable;

            certificateCollection.Import(rawData, password, keyStorageFlags);

            using var rootStore = new X509Store(Constants.RootStoreName, StoreLocation.CurrentUser);
            using var clientStore = new X509Store(Constants.KioskStoreName, StoreLocation.CurrentUser);

            rootStore.Open(OpenFlags.ReadWrite);
            clientStore.Open(OpenFlags.ReadWrite);

            foreach (var certificate in certificateCollection) 
            {
                if (certificate.HasPrivateKey)
                {
                    // Clearing the store first keeps the kiosk store at one certificate, which the
                    // accessor's single-item read requires.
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

            return importedCertificate;
        }
    }
}
