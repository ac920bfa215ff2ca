/*
 * The kiosk's page router: it turns page names into addresses, keeps the history of the pages shown
 * (each with its area, the first segment of its address) and the parameters of the page being
 * shown, and hands every navigation request to its listeners (the browser side follows them). The
 * page lifecycle reports back which page is really shown.
 */
using Galdelin.Kiosk.Controls.Context.Data.EventArgs.Router;
using Galdelin.Kiosk.Interfaces.UI.Interfaces;

namespace Galdelin.Kiosk.Controls;

public interface IRouterContext
{
    /// <summary>Address of the page shown, e.g. /blazor/UIStart; null before the first page.</summary>
    string CurrentPage { get; }

    string PreviousPage { get; }

    IPageParams PageParams { get; }

    /// <summary>True while the page shown is one of the app's own pages (under /blazor).</summary>
    bool IsBlazorPage { get; }

    /// <summary>True after ResetState until the next navigation or page load.</summary>
    bool IsClearState { get; }

    void Navigate(string url, bool reloadPage = false, bool pushCurrentToHistory = true,
        IPageParams pageParams = null, bool? forceLoad = null, bool? replaceHistoryEntry = null,
        string historyEntryState = null, bool isConfirmedPayments = true);

    /// <summary>Navigates to the page address with the arguments appended as path segments.</summary>
    Task GoTo(string page, object[] args = null);

    /// <summary>Goes to the last page of the history, which leaves it; without history nothing happens.</summary>
    void NavigateBack(bool needCloseDialogWindow = true);

    /// <summary>Takes the last page off the history: its address and area, or (null, null).</summary>
    (string page, string section) PopPageFromHistory();

    void RemovePageFromHistory(string page);

    void RemovePageHistoryAreas(params string[] areas);

    /// <summary>The last page of the history outside the given areas, or null.</summary>
    string GetLastPageHistoryWithSkipAreas(params string[] areas);

    void ResetState();

    void OnPageInitialized(string url);

    void OnPagePreLoaded(string url);

    void OnPageLoaded(string url);

    void Subscribe(Action<NextArgs> listener);

    void Unsubscribe(Action<NextArgs> listener);
}
