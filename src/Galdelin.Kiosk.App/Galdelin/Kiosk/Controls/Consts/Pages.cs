/*
 * Names of the kiosk's pages. A page name is the page's address under /blazor without the leading
 * slash (e.g. "Receive/OneService/Cash"), as services name their entry page. The app's own pages
 * are read once from the [Route] attributes of the app's page components; popup pages open as a
 * popup over the page shown (AppUIManager.LoadPopupPage).
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.Controls.Consts;

public static class Pages
{
    public const string BlazorPrefix = "/blazor";

    /// <summary>Pages shown in the plain host layout rather than the kiosk's (the ad player).</summary>
    public static readonly string[] DefaultAppLayoutPages = ["/player"];

    public static readonly HashSet<string> PopupPages = new(StringComparer.OrdinalIgnoreCase)
    {
        "PopupPages/ServiceQrPopup",
    };

    /// <summary>Entry pages of services that are paid for without choosing a payment method.</summary>
    public static readonly HashSet<string> PagesWithouveldeNixMethod = new(StringComparer.OrdinalIgnoreCase)
    {
        "Search/SearchPage",
        "MobileSearch/MobileSearch",
        "InfoPages/PaymentInfo",
        "InfoPages/PaymentInfoResult",
        "InfoPages/Refund/RefundSummary",
        "MultiplyServices/ChoosePaymentMethod",
    };

    private static readonly Lazy<HashSet<string>> _blazorPages = new(ReadBlazorPages);

    /// <summary>Every page the app can show: its routed pages and its popup pages.</summary>
    public static HashSet<string> BlazorPages => _blazorPages.Value;

    public static class PhonePage
    {
        public const string PhoneLink = "IbanTransfers/PhoneLink";
        public const string SendTransfer = "IbanTransfers/SendTransfer";
        public const string NLP_ViewDetails = "IbanTransfers/NLP_ViewDetails";
    }

    public static bool IsPopupPage(string page) => page != null && PopupPages.Contains(page.TrimStart('/'));

    /// <summary>
    /// The address of a page: a page name becomes /blazor/name; an address under /blazor or with a
    /// scheme stays as it is.
    /// </summary>
    public static string GetUrlStr(string page)
    {
        if (string.IsNullOrEmpty(page) || page == "/")
        {
            return BlazorPrefix + "/";
        }

        if (page.Contains("://") || page.StartsWith(BlazorPrefix + "/", StringComparison.OrdinalIgnoreCase)
            || page.Equals(BlazorPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return page;
        }

        return BlazorPrefix + "/" + page.TrimStart('/');
    }

    /// <summary>The area of a page: the first segment of its name ("PhoneNumberVerification/PhoneEnter" gives "PhoneNumberVerification").</summary>
    public static string GetArea(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return null;
        }

        string path = url.StartsWith(BlazorPrefix, StringComparison.OrdinalIgnoreCase) ? url[BlazorPrefix.Length..] : url;
        string[] segments = path.Split(['/', '?'], StringSplitOptions.RemoveEmptyEntries);
        return segments.Length > 1 ? segments[0] : "Common";
    }

    private static HashSet<string> ReadBlazorPages()
    {
        var pages = new HashSet<string>(PopupPages, StringComparer.OrdinalIgnoreCase);
        foreach (Type type in typeof(Pages).Assembly.GetTypes())
        {
            if (!typeof(IComponent).IsAssignableFrom(type))
            {
                continue;
            }

            foreach (RouteAttribute route in type.GetCustomAttributes<RouteAttribute>(inherit: false))
            {
                string name = route.Template.Trim('/');
                if (name.Length > 0)
                {
                    pages.Add(name);
                }
            }
        }

        return pages;
    }
}
