/*
 * One navigation request of the router context, as its listeners receive it: the full page address
 * (under /blazor for the app's own pages), whether the page must load again, whether the browser
 * must load the address in full (null: as ReloadPage says), whether the history entry is replaced,
 * and the history entry state handed to the browser.
 */
namespace Galdelin.Kiosk.Controls.Context.Data.EventArgs.Router;

public class NextArgs
{
    public string Url { get; init; }

    public bool ReloadPage { get; init; }

    public bool? ForceLoad { get; init; }

    public bool ReplaceHistoryEntry { get; init; }

    public string HistoryEntryState { get; init; }
}
