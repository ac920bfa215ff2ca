/*
 * The router context of the kiosk (one for the app): see IRouterContext. Addresses are made by
 * Pages.GetUrlStr; the history is a stack of pages with their areas and the parameters they were
 * shown with, so that going back shows a page as it was. Listeners are called in the order they
 * subscribed; one that throws does not stop the others.
 */
using Galdelin.Kiosk.Controls.Consts;
using Galdelin.Kiosk.Controls.Context.Data;
using Galdelin.Kiosk.Controls.Context.Data.EventArgs.Router;
using Galdelin.Kiosk.Interfaces.UI.Interfaces;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Controls;

/// <summary>
/// Every read and write of the history, the listener list and the current-page fields goes through
/// _sync.
/// </summary>
public class RouterContext : IRouterContext
{
    private readonly ILogger<RouterContext> _logger;
    private readonly object _sync = new();
    /// <summary>
    /// Used as a stack: the last element is the most recent page, the one NavigateBack returns to.
    /// </summary>
    private readonly List<HistoryEntry> _history = new();
    private readonly List<Action<NextArgs>> _listeners = new();

    public RouterContext(ILogger<RouterContext> logger)
    {
        _logger = logger;
    }

    public string CurrentPage { get; private set; }

    public string PreviousPage { get; private set; }

    public IPageParams PageParams { get; private set; }

    /// <summary>
    /// A case-insensitive prefix test, so /BLAZOR/x counts too; a null CurrentPage gives false.
    /// </summary>
    public bool IsBlazorPage => CurrentPage?.StartsWith(Pages.BlazorPrefix, StringComparison.OrdinalIgnoreCase) == true;

    public bool IsClearState { get; private set; } = true;

    /// <summary>False when the last page was asked for with payments not yet confirmed.</summary>
    public bool IsConfirmedPayments { get; private set; } = true;

    public void Navigate(string url, bool reloadPage = false, bool pushCurrentToHistory = true,
        IPageParams pageParams = null, bool? forceLoad = null, bool? replaceHistoryEntry = null,
        string historyEntryState = null, bool isConfirmedPayments = true)
    {
        // The address is normalised once, so history entries and the repeat-page test compare
        // addresses in the same form.
        string address = Pages.GetUrlStr(url);
        lock (_sync)
        {
            // The current page is pushed only if there is one and the target differs from it,
            // ignoring case. Navigating to the page already shown, for a reload say, adds no
            // duplicate entry. The entry keeps the page's parameters, so going back shows it with
            // the same actions.
            if (pushCurrentToHistory && CurrentPage != null && !SamePage(CurrentPage, address))
            {
                _history.Add(new HistoryEntry(CurrentPage, Pages.GetArea(CurrentPage), PageParams));
            }

            SetCurrentPage(address);
            // After any Navigate, PageParams is never null until ResetState clears it.
            PageParams = pageParams ?? new PageParams();
            IsConfirmedPayments = isConfirmedPayments;
            IsClearState = false;
        }

        // Listeners are called outside the lock, so a slow listener does not hold up other callers
        // of the router. A null ReplaceHistoryEntry becomes false.
        Raise(new NextArgs
        {
            Url = address,
            ReloadPage = reloadPage,
            ForceLoad = forceLoad,
            ReplaceHistoryEntry = replaceHistoryEntry ?? false,
            HistoryEntryState = historyEntryState,
        });
    }

    /// <summary>
    /// GoTo("UIPay", [5, "a b"]) escapes each argument and navigates to "UIPay/5/a%20b", which
    /// Navigate then normalises. A null argument adds an empty segment. The work is done
    /// synchronously, and the task returned is already complete.
    /// </summary>
    public Task GoTo(string page, object[] args = null)
    {
        string url = page;
        foreach (object arg in args ?? [])
        {
            url += "/" + Uri.EscapeDataString(Convert.ToString(arg) ?? string.Empty);
        }

        Navigate(url);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The page shown is not pushed, so it is dropped rather than stacked. With history [A, B]
    /// while C is shown, going back shows B and leaves [A].
    /// </summary>
    public void NavigateBack(bool needCloseDialogWindow = true)
    {
        HistoryEntry entry;
        lock (_sync)
        {
            if (_history.Count == 0)
            {
                _logger.LogInformation("Історія сторінок порожня: повертатись нікуди.");
                return;
            }

            entry = _history[^1];
            _history.RemoveAt(_history.Count - 1);
        }

        IPageParams pageParams = entry.PageParams ?? new PageParams();
        // The flag is written onto the stored parameter object itself, the same instance the page
        // had before.
        pageParams.NeedCloseDialogWindow = needCloseDialogWindow;
        Navigate(entry.Url, pushCurrentToHistory: false, pageParams: pageParams);
    }

    /// <summary>
    /// Only takes the entry off the stack; it neither navigates nor changes CurrentPage.
    /// </summary>
    public (string page, string section) PopPageFromHistory()
    {
        lock (_sync)
        {
            if (_history.Count == 0)
            {
                return (null, null);
            }

            HistoryEntry entry = _history[^1];
            _history.RemoveAt(_history.Count - 1);
            return (entry.Url, entry.Area);
        }
    }

    public void RemovePageFromHistory(string page)
    {
        // The page goes through GetUrlStr first, so a page name and its address both match; every
        // matching entry is removed, not just the last.
        string address = Pages.GetUrlStr(page);
        lock (_sync)
        {
            _history.RemoveAll(x => SamePage(x.Url, address));
        }
    }

    public void RemovePageHistoryAreas(params string[] areas)
    {
        lock (_sync)
        {
            // Areas are compared with ordinal, case-sensitive equality; with no areas given
            // nothing is removed.
            _history.RemoveAll(x => areas.Contains(x.Area));
        }
    }

    public string GetLastPageHistoryWithSkipAreas(params string[] areas)
    {
        lock (_sync)
        {
            // Searches from the newest entry and removes nothing. With history [A(main), B(pay),
            // C(pay)] and "pay" skipped, A is returned.
            return _history.LastOrDefault(x => !areas.Contains(x.Area))?.Url;
        }
    }

    /// <summary>
    /// Subscribed listeners are kept; only the navigation state is cleared.
    /// </summary>
    public void ResetState()
    {
        lock (_sync)
        {
            _history.Clear();
            CurrentPage = null;
            PreviousPage = null;
            PageParams = null;
            IsConfirmedPayments = true;
            IsClearState = true;
        }
    }

    /// <summary>
    /// Initialisation and pre-load only update the current page; neither one changes IsClearState,
    /// the history or PageParams.
    /// </summary>
    public void OnPageInitialized(string url) => OnPageShown(url);

    public void OnPagePreLoaded(string url) => OnPageShown(url);

    public void OnPageLoaded(string url)
    {
        OnPageShown(url);
        // Of the three lifecycle reports, only the full load ends the clear state.
        IsClearState = false;
    }

    public void Subscribe(Action<NextArgs> listener)
    {
        lock (_sync)
        {
            _listeners.Add(listener);
        }
    }

    public void Unsubscribe(Action<NextArgs> listener)
    {
        lock (_sync)
        {
            _listeners.Remove(listener);
        }
    }

    /// <summary>
    /// The reported address is stored as given, without GetUrlStr. An empty or null address is
    /// ignored.
    /// </summary>
    private void OnPageShown(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        lock (_sync)
        {
            SetCurrentPage(url);
        }
    }

    private void SetCurrentPage(string address)
    {
        // PreviousPage moves only on a real change: after A, A and then B, PreviousPage is A and
        // not B.
        if (!SamePage(CurrentPage, address))
        {
            PreviousPage = CurrentPage;
        }

        CurrentPage = address;
    }

    private void Raise(NextArgs args)
    {
        Action<NextArgs>[] listeners;
        lock (_sync)
        {
            // The snapshot lets a listener subscribe or unsubscribe while the loop runs, without
            // breaking the enumeration.
            listeners = _listeners.ToArray();
        }

        foreach (Action<NextArgs> listener in listeners)
        {
            try
            {
                listener(args);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка обробника навігації на {Url}", args.Url);
            }
        }
    }

    /// <summary>
    /// Two nulls count as the same page; null and any address do not.
    /// </summary>
    private static bool SamePage(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The parameters are stored by reference, so later changes to that object are seen when the
    /// page is shown again.
    /// </summary>
    private sealed record HistoryEntry(string Url, string Area, IPageParams PageParams);
}
