/*
 * Handles the kiosk's traffic counters: it fetches the record to send for a period, marks a record
 * sent by id, updates a period's traffic, and deletes sent records older than a date. Every call
 * goes through the injected IDBTrafficManager, and the handler keeps no state of its own.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Interfaces.DB;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Kiosks;

public class KioskTrafficsHandler :
  IRequestHandler<GetTrafficToSend, KioskTraffic>,
  IRequestHandler<MarkTrafficAsSent>,
  IRequestHandler<UpdateTrafficByPeriod>,
  IRequestHandler<DeleteTrafficWithSendDateBefore>
{
    private readonly IDBTrafficManager _dbTrafficManager;

    public KioskTrafficsHandler(IDBTrafficManager dBTrafficManager)
    {
        _dbTrafficManager = dBTrafficManager;
    }

    /// <summary>
    /// Records are selected by Period, whereas MarkTrafficAsSent identifies a record by Id, so the
    /// caller needs the Id from the returned KioskTraffic.
    /// </summary>
    public async Task<KioskTraffic> Handle(GetTrafficToSend request, CancellationToken cancellationToken)
    {
        var traffic = await _dbTrafficManager.GetTrafficToSendAsync(request.Period, cancellationToken);
        return traffic;
    }

    public async Task<Unit> Handle(MarkTrafficAsSent request, CancellationToken cancellationToken)
    {
        await _dbTrafficManager.MarkTrafficAsSentAsync(request.Id, cancellationToken);
        return Unit.Value;
    }

    /// <summary>
    /// The request's Period and Traffic go to the manager together, and the manager decides how the
    /// stored counter for that period changes.
    /// </summary>
    public async Task<Unit> Handle(UpdateTrafficByPeriod request, CancellationToken cancellationToken)
    {
        await _dbTrafficManager.UpdateTrafficByPeriodAsync(request.Period, request.Traffic, cancellationToken);
        return Unit.Value;
    }

    /// <summary>
    /// Only records whose send date is before BeforeDate are targeted, so records that were never
    /// sent are selected by the manager's own rule, not here.
    /// </summary>
    public async Task<Unit> Handle(DeleteTrafficWithSendDateBefore request, CancellationToken cancellationToken)
    {
        await _dbTrafficManager.DeleteTrafficWithSendDateBeforeAsync(request.BeforeDate, cancellationToken);
        return Unit.Value;
    }
}
