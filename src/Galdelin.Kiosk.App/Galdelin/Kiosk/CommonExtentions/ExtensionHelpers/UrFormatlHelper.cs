/*
 * Normalizes the two halves of a URL so they join cleanly: base addresses are given a trailing
 * slash and page paths lose their leading slashes. Null or empty strings and a null Uri come back
 * unchanged.
 */
namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

public static class UrFormatlHelper
{
    /// <summary>
    /// Check if `/` on end of string and normalize string.
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public static string NormalizeBaseUrl(this string url)
    {
        if (string.IsNullOrEmpty(url))
            return url;

        if (!url.EndsWith("/"))
            return url + "/";

        return url;
    }

    /// <summary>
    /// Check if `/` on end of uri and normalize uri.
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public static Uri NormalizeBaseUri(this Uri uri)
    {
        if (uri == null)
            return uri;

        var urlString = uri.ToString();
        if (!urlString.EndsWith("/"))
            return new Uri(urlString + "/");

        return uri;
    }

    /// <summary>
    /// Check if `/` on start of page url
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public static string NormalizePagePath(this string url)
    {
        if (string.IsNullOrEmpty(url))
            return url;

        // Every leading slash is removed, so "//pay/start" becomes "pay/start".
        return url.TrimStart('/');
    }
}
