/*
 * Publishes the service catalogue, groups and featured services as observables, so screens
 * subscribe to them instead of polling. Paging and group selection live in DisplayContext, and
 * WarmUpMainServices is an awaitable step that accepts a cancellation token.
 */
using Galdelin.Kiosk.Common.Consts;
using Galdelin.Kiosk.Data.Model.Services;

namespace Galdelin.Kiosk.Common.Interfaces.ClientService;

public interface IClientServicesContext
{
    IObservable<IEnumerable<IClientService>> Services { get; }
    IObservable<IEnumerable<ServiceGroup>> Groups { get; }
    IClientServicesDisplayContext DisplayContext { get; }
    IObservable<IClientService> FistTopService { get; }
    IObservable<IClientService> SecondTopService { get; }
    IObservable<IClientService> MainBigService { get; }
    IObservable<IEnumerable<GroupInfo>> GroupInfos { get; }
    IObservable<IClientService> UniversalService { get; }
    IObservable<IClientService> CurrentButton { get; }
    IObservable<IClientService> ArmyAssistanceService { get; }
    Task WarmUpMainServices(CancellationToken token = default);
}
