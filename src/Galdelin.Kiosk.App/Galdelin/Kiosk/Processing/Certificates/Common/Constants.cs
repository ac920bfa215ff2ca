/*
 * Names of the current-user stores for chain certificates and for the kiosk's own certificate.
 */
namespace Galdelin.Kiosk.Processing.Certificates.Common
{
    public static class Constants
    {
        public const string RootStoreName = "City24Root";
        public const string KioskStoreName = "Galdelin";
    }
}
