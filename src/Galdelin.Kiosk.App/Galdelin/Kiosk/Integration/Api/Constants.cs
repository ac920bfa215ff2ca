/*
 * Holds the header name used for request authentication; callers compile the value in as a
 * constant.
 */
namespace Galdelin.Kiosk.Integration.Api
{
    public static class Constants
    {
        public const string RequestAuthHeader = "City24Auth";
    }
}
