/*
 * Wraps a path string in a UrlBuilder so it can be chained.
 */
namespace Galdelin.Kiosk.Integration.Api.Extensions
{
    public static class UriBuilderExtensions
    {
        public static UrlBuilder GetUrl(this string url)
        {
            return new UrlBuilder(url);
        }
    }
}
