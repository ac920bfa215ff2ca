/*
 * The search page a search statistic is counted for: the main search (SearchPage's StatisticObj)
 * or the cart's (CartServiceSearchPage counts 2).
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Search.ServiceSearch;

public enum SearchPageType
{
    SearchPage = 1,
    CartSearch = 2
}
