/*
 * Runs a background loop that, once per interval, asks the owner for a request through GetRequest,
 * sends it with the poller client and passes any non-null response to ReceiveMessage. StartAsync
 * launches the loop on the thread pool under a token linked to the caller's. StopAsync cancels
 * that token and waits up to ten seconds for the loop to end. A one-slot semaphore is held for
 * each whole cycle, so IsPolling and WaitPollProcessEvent let other code see or wait out a cycle
 * in progress. Both delegates must be set before the first tick, and a response with NeedEndPoll
 * ends the loop.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Integration.Api.Poll
{
	/// <summary>
	/// Базовий клас для опитування.
	/// </summary>
	public class BasePoller<Request, Response> : IBasePoller, IAsyncDisposable
		where Request : class, IBasePollRequest
		where Response : class, IBasePollResponce
	{
		protected readonly ILogger<BasePoller<Request, Response>> Logger;

		/// <summary>
		/// Задача, яка потенціально виконує запит
		/// </summary>
		private readonly IPollerClient<Request, Response> _pollerClient;
		private readonly TimeSpan _interval;
		/// <summary>
		/// Taken at the start of each cycle and released in its finally block, so a count of 0
		/// means a cycle is running.
		/// </summary>
		private readonly SemaphoreSlim _pollSemaphore = new(1, 1);
		/// <summary>
		/// Non-null once started, and StartAsync treats it as the already-running flag. It is never
		/// reset, so a second StartAsync call does nothing.
		/// </summary>
		private CancellationTokenSource _cts;
		private Task _pollingTask;
		protected IServiceProvider ServiceProvider;

		public Func<Response, Task> ReceiveMessage { get; set; }
		public Func<Task<Request>> GetRequest { get; set; }
		public bool Disposed { get; private set; }

		/// <summary>
		/// Інтервал у секундах.
		/// </summary>
		public int IntervalSeconds => (int)_interval.TotalSeconds;

		public bool IsPolling => _pollSemaphore.CurrentCount == 0;

		public BasePoller(IServiceProvider serviceProvider, ILogger<BasePoller<Request, Response>> logger, IPollerClient<Request, Response> pollerClient, int intervalSeconds)
		{
			ServiceProvider = serviceProvider;
			// Whole seconds. For example, 30 means the first request goes out about 30 s after
			// StartAsync, because PeriodicTimer does not tick immediately.
			_interval = TimeSpan.FromSeconds(intervalSeconds);
			_pollerClient = pollerClient;
			Logger = logger;
		}

		/// <summary>
		/// Початок опитування.
		/// </summary>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		public Task StartAsync(CancellationToken cancellationToken = default)
		{
			if (_cts != null)
				return Task.CompletedTask; // Уже запущено

			_cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			_pollingTask = Task.Run(() => PollLoopAsync(_cts.Token));

			return Task.CompletedTask;
		}

		/// <summary>
		/// Зупинка опитування.
		/// </summary>
		public async Task StopAsync()
		{
			if (_cts == null || Disposed)
				return;

			await StopLoopAsync();
		}

		private async Task StopLoopAsync()
		{
			_cts.Cancel();

			try
			{
				// Cancellation makes the loop end with OperationCanceledException, which is caught
				// below. After 10 s the wait throws TimeoutException, but the loop itself runs on
				// until it observes the token.
				await _pollingTask.WaitAsync(TimeSpan.FromSeconds(10));
			}
			catch (OperationCanceledException)
			{
				// Очікуване завершення через CancellationToken.
			}
			catch (TimeoutException)
			{
				Logger.LogWarning("Polling task did not stop in time.");
			}
		}

		/// <summary>
		/// Цикл опитування.
		/// </summary>
		/// <param name="token"></param>
		/// <returns></returns>
		private async Task PollLoopAsync(CancellationToken token)
		{
			using var _timer = new PeriodicTimer(_interval);
			
			// This returns only on a tick. A cancelled token makes it throw, which ends the loop
			// outside the try block.
			while (await _timer.WaitForNextTickAsync(token))
			{
				await _pollSemaphore.WaitAsync(token);
				try
				{
					var request = await GetRequest();
					// Disposed is checked again after each await, so a poller disposed mid-cycle
					// neither sends nor delivers. continue still passes through finally, which
					// releases the semaphore.
					if (request == null || Disposed)
						continue;

					var response = await _pollerClient.Poll(request);

					if (response == null || Disposed)
						continue;

					await ReceiveMessage(response);

					// The server can end polling: cancelling the shared source stops the loop, and
					// return still runs finally.
					if (response.NeedEndPoll)
					{
						_cts.Cancel();
						return;
					}
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, "Polling error");
				}
				finally
				{
					_pollSemaphore.Release();
				}
			}
		}

		/// <summary>
		/// Очікуємо завершення обробки события
		/// </summary>
		/// <param name="millisecondsTimeout">В мс. 20000 мс стандартний таймаут апи</param>
		/// <returns></returns>
		public async Task WaitPollProcessEvent(int millisecondsTimeout = 20_000)
		{
			// Used as a barrier: getting the semaphore means no cycle is in progress. It is
			// released at once so polling can continue.
			if (await _pollSemaphore.WaitAsync(millisecondsTimeout))
				_pollSemaphore.Release();
		}

		public async ValueTask DisposeAsync()
		{
			if (Disposed)
				return;

			// Set first, so a cycle already in flight sees it and skips sending or delivering.
			Disposed = true;

			if (_cts != null)
				await StopLoopAsync();
			_cts?.Dispose();
			_pollSemaphore?.Dispose();

			ReceiveMessage = null;
			GetRequest = null;
		}
	}
}
