/*
 * Runs an async callback on a fixed interval in a background loop that the constructor starts.
 * Each tick awaits the callback before waiting for the next one, so calls never overlap; callback
 * exceptions are logged and the loop keeps going. Stop and DisposeAsync cancel the shared token
 * source, which ends the wait and lets the loop clear the running flag.
 */
using Galdelin.Kiosk.CommonExtentions.Events;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.CommonExtentions.TimerHelpers
{
    public class AsyncPeriodicTimer : IAsyncDisposable
    {
        private readonly PeriodicTimer _timer;
        private CancellationTokenSource _cts;
        private readonly Func<Task> _callback;
        private bool _isRunning;
        protected ILogger Logger { get; init; }
        public bool IsRunning => _isRunning;

        public AsyncPeriodicTimer(TimeSpan interval, Func<Task> callback, ILogger logger)
        {
            Logger = logger;
            _timer = new PeriodicTimer(interval);
            _callback = callback;
            _cts = new CancellationTokenSource();
            Start(); // автозапуск
        }

        public void Start()
        {
            if (_isRunning)
                return;

            _isRunning = true;

            if (_cts.IsCancellationRequested)
            {
                _cts.Dispose();
                _cts = new CancellationTokenSource();
            }
            var token = _cts.Token;

            _ = Task.Run(async () =>
            {
                try
                {
                    // WaitForNextTickAsync throws OperationCanceledException once the token is
                    // cancelled, which is how Stop ends this loop.
                    while (await _timer.WaitForNextTickAsync(token))
                    {
                        try
                        {
                            await _callback();
                        }
                        catch (Exception ex)
                        {
                            Logger?.Error(ex);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // normal -> ignore
                }
                finally
                {
                    _isRunning = false;
                }
            });
        }

        public void Stop()
        {
            if (!_isRunning) return;

            _cts.Cancel();
            _isRunning = false;
        }

        public async ValueTask DisposeAsync()
        {
            // Disposal does not wait for the loop to finish, so a callback already running
            // completes on its own.
            Stop();

            _cts.Dispose();
            _timer.Dispose();

            await Task.CompletedTask;
        }
    }

}
