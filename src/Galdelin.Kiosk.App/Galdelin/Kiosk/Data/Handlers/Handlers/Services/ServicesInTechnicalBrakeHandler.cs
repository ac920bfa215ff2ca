/*
 * Writes and reads the set of service ids under technical break through IDBServices. Each write
 * attempt is announced with a ServicesUpdated notification so that subscribers can refresh.
 */
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;
using Galdelin.Kiosk.Interfaces.DB;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Services;

public class ServicesInTechnicalBrakeHandler : IRequestHandler<UpdateServicesInTechnicalBrakeRequest>,
    IRequestHandler<UpdateServicesInTechnicalBrakeRequest, Unit>,
    IRequestHandler<GetServicesInTechnicalBrakeRequest, HashSet<int>?>
{
    protected ILogger<ServicesInTechnicalBrakeHandler> Logger { get; init; }
    protected IDBServices DBServices { get; init; }
    protected IMediator Mediator { get; init; }

    public ServicesInTechnicalBrakeHandler(IServiceProvider serviceProvider,
        ILogger<ServicesInTechnicalBrakeHandler> logger,
        IDBServices dBServices, IMediator mediator)
    {
        Logger = logger;
        DBServices = dBServices;
        Mediator = mediator;
    }

    /// <summary>
    /// The notification is published in finally, so it goes out whether the database update
    /// succeeded or threw. On failure, the exception still propagates after the publish.
    /// </summary>
    public async Task<Unit> Handle(UpdateServicesInTechnicalBrakeRequest request, CancellationToken cancellationToken)
    {
        try
        {
            await DBServices.UpdateServicesInTechnicalBrakeAsync(request.ServicesTechnicalBreak, cancellationToken);
        }
        finally
        {
            await Mediator.Publish(new ServicesUpdated(), cancellationToken);
        }

        return default;
    }

    /// <summary>
    /// Returns the database task directly. The catch only sees exceptions thrown while starting the
    /// call; it logs them and returns an empty set instead of failing.
    /// </summary>
    public Task<HashSet<int>?> Handle(GetServicesInTechnicalBrakeRequest request, CancellationToken cancellationToken)
    {
        try
        {
            return DBServices.GetServicesInTechnicalBreakAsync(cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
        }

        return Task.FromResult<HashSet<int>?>(new HashSet<int>());
    }
}
