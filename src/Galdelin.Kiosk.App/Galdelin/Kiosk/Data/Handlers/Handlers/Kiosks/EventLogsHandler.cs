/*
 * Stores and reads kiosk event logs, marks them sent by id, and deletes sent logs older than a
 * date. Adding an event can also trigger an immediate push to the server through IEventsSender.
 * AddEventLogSafe runs the same add path but discards failures, and every other request goes
 * straight to EventLogsRepository.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Kiosks;
using Interfaces.Modules;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Kiosks;

public class EventLogsHandler :
  IRequestHandler<GetEventLogsReadyToSend, List<EventLog>>,
  IRequestHandler<MarkEventLogsAsSent, Unit>,
  IRequestHandler<AddEventLog, Unit>,
  IRequestHandler<AddEventLogSafe, Unit>,
  IRequestHandler<GetLastEventLog, EventLog>,
  IRequestHandler<DeleteEventLogsWithSendDateBefore, Unit>
{
    private readonly EventLogsRepository _eventLogsRepository;
    private readonly IEventsSender _eventsSender;

    public EventLogsHandler(EventLogsRepository eventLogsRepository, IEventsSender eventsSender)
    {
        _eventLogsRepository = eventLogsRepository;
        _eventsSender = eventsSender;
    }

    public Task<List<EventLog>> Handle(GetEventLogsReadyToSend request, CancellationToken cancellationToken)
    {
        return _eventLogsRepository.GetReadyToSendAsync(cancellationToken);
    }

    public async Task<Unit> Handle(MarkEventLogsAsSent request, CancellationToken cancellationToken)
    {
        await _eventLogsRepository.MarkAsSendAsync(request.Ids, cancellationToken);

        return Unit.Value;
    }

    /// <summary>
    /// TimeOccured is passed after the cancellation token, as the repository's trailing argument.
    /// </summary>
    public async Task<Unit> Handle(AddEventLog request, CancellationToken cancellationToken)
    {
        await _eventLogsRepository.AddAsync(request.EventSource, request.EventType, request.BinData, cancellationToken, request.TimeOccured);

        // The forced send starts only after the event has been stored, so the new log is already
        // in the store when sending begins. The call is not awaited here.
        if (request.ForceSendEvents)
        {
            _eventsSender.ForceSendEventsToServer();
        }

        return Unit.Value;
    }

    /// <summary>
    /// This reuses the AddEventLog handler on the same request, so storing and force-sending behave
    /// identically. Any exception from either is dropped, and the caller always receives Unit.
    /// </summary>
    public async Task<Unit> Handle(AddEventLogSafe request, CancellationToken cancellationToken)
    {
        try
        {
            await Handle((AddEventLog)request, cancellationToken);
        }
        catch (Exception) { }

        return Unit.Value;
    }

    public async Task<EventLog> Handle(GetLastEventLog request, CancellationToken cancellationToken)
    {
        var eventLog = await _eventLogsRepository.GetLastEventLogAsync(request.EventSource, request.EventCode, cancellationToken);
        return eventLog;
    }

    /// <summary>
    /// BeforeDate is compared against send dates, not occurrence dates, inside the repository.
    /// </summary>
    public async Task<Unit> Handle(DeleteEventLogsWithSendDateBefore request, CancellationToken cancellationToken)
    {
        await _eventLogsRepository.DeleteEventLogsWithSendDateBeforeAsync(request.BeforeDate, cancellationToken);
        return Unit.Value;
    }
}
