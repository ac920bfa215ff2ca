/*
 * Answers MediatR requests about payment services by forwarding each to the services, buttons,
 * groups or rates repository and returning its result unchanged. Most lookups are one-line
 * delegations. The list handlers pass a query lambda to the repository's GetAsync, which supplies
 * the base query and the cancellation token and runs the lambda, so the filtering and eager
 * loading are decided here. Featured services such as the top buttons and the main big service are
 * chosen by page parameter name through GetServicesByPageParamName, taking the first match. Write
 * handlers return Unit once the repository call completes, and repository exceptions propagate to
 * the sender.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Data.Repository.Services;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Services;

/// <summary>
/// One instance serves every listed request type. The four repositories arrive through
/// primary-constructor injection and are shared by all Handle methods, which keep no state of their
/// own.
/// </summary>
public class ServicesHandler(
    IServicesRepository servicesRepository,
    IButtonsRepository buttonsRepository,
    IServiceGroupsRepository serviceGroupsRepository,
    ServiceRatesRepository serviceRatesRepository) : IRequestHandler<GetServicesCount, int>,
    IRequestHandler<GetServiceHashes, Dictionary<int, string>>,
    IRequestHandler<DeleteServices>,
    IRequestHandler<UpdateServices>,
    IRequestHandler<GetServiceById, Service?>,
    IRequestHandler<GetServiceByCardBin, Service?>,
    IRequestHandler<GetServiceByIdentity, Service?>,
    IRequestHandler<GetServices, List<Service>?>,
    IRequestHandler<GetButtons, List<Button>?>,
    IRequestHandler<GetTopButtons, List<Service>?>,
    IRequestHandler<GetMainBigService, Service?>,
    IRequestHandler<GetUniversalService, Service?>,
    IRequestHandler<GetArmyAssistanceService, Service?>,
    IRequestHandler<GetCashDeskService, Service?>,
    IRequestHandler<GetServiceGroups, List<ServiceGroup>?>,
    IRequestHandler<GetServiceRates, List<ServiceRate>?>,
    IRequestHandler<GetSearchableServices, IReadOnlyCollection<Service>>
{
    public Task<int> Handle(GetServicesCount request, CancellationToken cancellationToken)=>
        servicesRepository.GetCountAsync(cancellationToken);

    /// <summary>
    /// Projects every service to its Id and Hash in a single query, so the caller gets a dictionary
    /// keyed by Id. An empty table yields an empty dictionary.
    /// </summary>
    public Task<Dictionary<int, string>> Handle(GetServiceHashes request, CancellationToken cancellationToken)=>
        servicesRepository.GetAsync<Dictionary<int, string>>((query, ct) => query.ToDictionaryAsync(x => x.Id, x => x.Hash, ct), cancellationToken);

    public async Task<Unit> Handle(DeleteServices request, CancellationToken cancellationToken)
    {
        await servicesRepository.DeleteAsync(request.Ids, cancellationToken);
        return default;
    }

    public async Task<Unit> Handle(UpdateServices request, CancellationToken cancellationToken)
    {
        await servicesRepository.UpdateAsync(request.Services, cancellationToken);
        return default;
    }

    public Task<Service?> Handle(GetServiceById request, CancellationToken cancellationToken)=>
        servicesRepository.GetByIdAsync(request.Id, cancellationToken);

    public Task<Service?> Handle(GetServiceByCardBin request, CancellationToken cancellationToken)=>
        servicesRepository.GetByCardBinAsync(request.CardBin, cancellationToken);

    public Task<Service?> Handle(GetServiceByIdentity request, CancellationToken cancellationToken)=>
        servicesRepository.GetByIdentityAsync(request.Identity, cancellationToken);


    /// <summary>
    /// Loads all services with their image, commissions and group links. When IsCart is set, it
    /// keeps services whose IsExcludedFromCart is false or null and drops only those where it is
    /// explicitly true.
    /// </summary>
    public async Task<List<Service>?> Handle(GetServices request, CancellationToken cancellationToken)
    {
        var services = await servicesRepository.GetAsync((query, ct) =>
        {
            // The filter is applied before the Includes are chained, so it becomes part of the
            // same database query rather than running in memory.
            if (request.IsCart)
                query = query.Where(o => o.IsExcludedFromCart != true);

            return query.Include(x => x.Image)
                .Include(x => x.Commissions)
                .Include(x => x.ServicesXServiceGroups)
                .ThenInclude(sg => sg.ServiceGroup)
                .ToListAsync(ct);
        }, cancellationToken);

        return services;
    }

    /// <summary>
    /// Loads every button with its image and, through ServicesXButtons, each linked service
    /// together with that service's image and commissions.
    /// </summary>
    public async Task<List<Button>?> Handle(GetButtons request, CancellationToken cancellationToken)
    {
        var buttons = await buttonsRepository.GetAsync((query, ct) => query.Include(x => x.Image)
            .Include(x => x.ServicesXButtons)
                .ThenInclude(sb => sb.Service)
            .ThenInclude(s=>s.Image)
            .Include(x => x.ServicesXButtons)
                .ThenInclude(sb => sb.Service)
            .ThenInclude(s => s.Commissions)
            .ToListAsync(ct), cancellationToken);

        return buttons;
    }

    /// <summary>
    /// Returns exactly two entries: index 0 comes from FirstTopButton and index 1 from
    /// SecondTopButton. Either entry is null when its lookup finds nothing, so callers must check
    /// both positions.
    /// </summary>
    public async Task<List<Service>?> Handle(GetTopButtons request, CancellationToken cancellationToken)
    {
        var firstTopButton = await servicesRepository.GetServicesByPageParamName(["FirstTopButton"],
            request.SelectButtonIdIfServiceEntryPageIsNot, request.PayMethodId,
            request.IncludePayoutService, cancellationToken);
        // Runs after the first lookup completes, with the same filters, and differs only in the
        // parameter name.
        var secondTopButton = await servicesRepository.GetServicesByPageParamName(["SecondTopButton"],
            request.SelectButtonIdIfServiceEntryPageIsNot,
            request.PayMethodId, request.IncludePayoutService, cancellationToken)
            ;

        return [firstTopButton.FirstOrDefault(), secondTopButton.FirstOrDefault()];
    }

    /// <summary>
    /// Uses the same selection as the top buttons but with MainBigService. When several services
    /// match, the repository's ordering decides which comes first, and null comes back when none
    /// match.
    /// </summary>
    public async Task<Service?> Handle(GetMainBigService request, CancellationToken cancellationToken)
    {
        var services = await servicesRepository.GetServicesByPageParamName(["MainBigService"],
            request.SelectButtonIdIfServiceEntryPageIsNot, request.PayMethodId,
            request.IncludePayoutService, cancellationToken);

        return services.FirstOrDefault();
    }

    public async Task<List<ServiceGroup>?> Handle(GetServiceGroups request, CancellationToken cancellationToken)
    {
        var serviceGroups = await serviceGroupsRepository.GetToShowAsync(cancellationToken);

        return serviceGroups;
    }

    public async Task<List<ServiceRate>?> Handle(GetServiceRates request, CancellationToken cancellationToken)
    {
        var serviceRates = await serviceRatesRepository.GetAsync(cancellationToken);

        return serviceRates;
    }
    
    /// <summary>
    /// Builds the searchable list: only activated services, excluding any with GroupPriority -2 and
    /// any whose Position carries the Position.СтраницаОплаты flag, with rate, image and
    /// commissions loaded.
    /// </summary>
    public async Task<IReadOnlyCollection<Service>> Handle(GetSearchableServices request, CancellationToken cancellationToken)
    {
        var services = await servicesRepository.GetAsync((query, ct) =>
        {
            var filtered = query
                .Include(o=>o.Rate)
                .Include(o=>o.Image)
                .Include(o=>o.Commissions)
                .Where(o=>o.Activated
                          && o.GroupPriority != -2
                          && !o.Position.HasFlag(Position.СтраницаОплаты));

            // The cart filter uses the same null-tolerant rule as GetServices and is appended to
            // the single query before it executes.
            if (request.IsCart)
                filtered = filtered.Where(o=>o.IsExcludedFromCart!=true);

            return filtered.ToListAsync(ct);
        }, cancellationToken);

        return services;
    }

    /// <summary>
    /// These three lookups return whichever Service the matching repository method selects, or null
    /// as it returns it.
    /// </summary>
    public Task<Service?> Handle(GetUniversalService request, CancellationToken cancellationToken) =>
        servicesRepository.GetUniversalServiceAsync(cancellationToken);

    public Task<Service?> Handle(GetArmyAssistanceService request, CancellationToken cancellationToken) =>
        servicesRepository.GetArmyAssistanceServiceAsync(cancellationToken);

    public Task<Service?> Handle(GetCashDeskService request, CancellationToken cancellationToken) =>
        servicesRepository.GetCashDeskServiceAsync(cancellationToken);
}
