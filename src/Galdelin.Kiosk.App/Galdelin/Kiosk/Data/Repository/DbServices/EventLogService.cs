/*
 * Saves event-log entries through MediatR and keeps any entry that cannot be sent yet in a static
 * queue shared by all instances. Each new entry first flushes that queue and then sends itself, so
 * a backlog goes out before newer entries. The queue is also flushed when the host starts and
 * stops. The mediator is resolved on first use, and entries that arrive while it cannot be
 * resolved wait in the queue.
 */
using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Utilities.Common.DI;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace Galdelin.Kiosk.Data.Repository.DbServices;

internal class EventLogService(ILogger<EventLogService> logger) : IEventLogService, IHostedService
{
	private static ConcurrentQueue<AddEventLog> _addEventLogs = new();

	private IMediator? _mediator = null;
	/// <summary>
	/// If resolution yields null the field stays null, so resolution is tried again on each access
	/// and entries are queued until it succeeds.
	/// </summary>
	protected IMediator? Mediator => _mediator ??= DependencyManager.Resolve<IMediator>();

	public void AddToEventLog(EventSource eventSource, EventCode eventCode, string? data = null) =>
		AddToEventLogAsync(eventSource, eventCode, data).RunSync();

	public async Task AddToEventLogAsync(EventSource eventSource, EventCode eventCode, string? data = null, CancellationToken token = default)
	{
		var eventLog = new AddEventLog(eventSource, eventCode, data);

		try
		{
			if (Mediator is null)
			{
				_addEventLogs.Enqueue(eventLog);
				return;
			}

			await FlushAsync(token);

			await Mediator.Send(eventLog, token);
		}
		catch (Exception ex)
		{
			// Any failure in flushing or sending puts the new entry into the queue for the next
			// flush.
			_addEventLogs.Enqueue(eventLog);
			logger.LogError(ex, "Помилка при додаванні логу в БД. Лог додано в чергу на додавання.");
		}
	}

	public async Task AddToEventLogWithTimeoutAsync(
	EventSource eventSource,
	EventCode eventCode,
	string? data = null,
	int timeoutSeconds = 15,
	CancellationToken token = default)
	{
		var eventLog = new AddEventLog(eventSource, eventCode, data);

		try
		{
			var eventTask = AddToEventLogAsync(eventSource, eventCode, data, token);

			// The wait is five seconds longer than requested: 15 gives 20 seconds. On timeout the
			// send task is left running and the entry is also queued.
			var timeoutTask = Task.Delay(TimeSpan.FromSeconds(timeoutSeconds + 5), token);

			var completedTask = await Task.WhenAny(eventTask, timeoutTask);

			if (completedTask == eventTask)
			{
				await eventTask;
				return;
			}

			logger.LogWarning("Timeout {timeout}s при додаванні EventLog (Source:{source}, Type:{type}, Data:{data}). Лог додано в чергу.",
				timeoutSeconds, eventSource, eventCode, data);

			_addEventLogs.Enqueue(eventLog);
		}
		catch (OperationCanceledException) when (token.IsCancellationRequested)
		{
			logger.LogWarning("Операція скасована токеном при додаванні EventLog (Source:{source}, Type:{type}, Data:{data}). Лог додано в чергу.",
				eventSource, eventCode, data);

			_addEventLogs.Enqueue(eventLog);
		}
		catch (Exception ex)
		{
			logger.LogError(ex, "Помилка при додаванні логу в БД. Лог додано в чергу на повторну спробу.");
			_addEventLogs.Enqueue(eventLog);
		}
	}


	public Task FlushAsync(CancellationToken cancellationToken = default) =>
		FlushInternalAsync(cancellationToken: cancellationToken);

	protected async Task FlushInternalAsync(bool notForceSend = false, CancellationToken cancellationToken = default)
	{
		if (Mediator is null) return;

		// Failures are collected and re-queued only after the queue is drained, so an entry that
		// keeps failing is tried once per flush rather than in an endless loop.
		var failed = new List<AddEventLog>();

		while (_addEventLogs.TryDequeue(out var eventLog))
		{
			try
			{
				if (notForceSend)
					eventLog.ForceSendEvents = false;

				await Mediator.Send(eventLog);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, $"Помилка при відправленняі черги EventLog (Source:{eventLog.EventSource}, Type:{eventLog.EventType}, Data:{eventLog.BinData}). Подію залишено для повторної спроби.");
				failed.Add(eventLog);
			}
		}

		foreach (var item in failed)
			_addEventLogs.Enqueue(item);
	}

	public async Task StartAsync(CancellationToken cancellationToken)
	{
		try
		{
			await FlushInternalAsync(cancellationToken: cancellationToken);
		}
		catch (Exception ex)
		{
			logger.LogError(ex, ex.Message);
		}
	}

	public async Task StopAsync(CancellationToken cancellationToken)
	{
		try
		{
			await FlushInternalAsync(true, cancellationToken);
		}
		catch (Exception ex)
		{
			logger.LogError(ex, ex.Message);
		}
	}
}
