/*
 * Holds the fallback base address, which ends in a slash so relative routes resolve beneath it.
 */
namespace Galdelin.Kiosk.Integration.Api.Consts
{
    public static class ServerUrls
    {
        public const string DefaultUrl = "http://api.kiosk-server.example:8088/api/";
    }
}
