/*
 * Searches services and delivers results as an observable of service and SearchPosition pairs.
 * ChangeSearchText, GoNext and GoBack move the results, and CanGoBack and CanGoNext signal when
 * paging is possible.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Common.Interfaces.Search;

public interface ISearchContext : IDisposable
{
    IObservable<IEnumerable<(IClientService,SearchPosition)>> Services { get; }
    IObservable<bool> CanGoBack { get; }
    IObservable<bool> CanGoNext { get; }
    IEnumerable<(IClientService, SearchPosition)> CurrentServices { get; }
    void GoNext();
    void GoBack();
    void ChangeSearchText(string searchText);
    void ResetState();
}
