/*
 * Holds per-request option keys; nameof keeps each value equal to its member name.
 */
namespace Galdelin.Kiosk.Integration.Api.Consts
{
    public static class RequestOptionsKeys
    {
        public const string IgnoreAuthRequestHandler = nameof(IgnoreAuthRequestHandler);
    }
}
