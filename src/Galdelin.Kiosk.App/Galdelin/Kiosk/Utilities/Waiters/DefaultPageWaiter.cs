/*
 * Blocks the caller until the UI reports the start or default page, or until a timeout passes, by
 * polling IUIManager.IsStartOrDefaultPage. Wait sleeps the calling thread between checks, while
 * WaitAsync awaits delays and also stops early on the caller's token. Neither reports whether the
 * page was reached or time ran out.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Interfaces.UI;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Utilities.Waiters
{
    public class DefaultPageWaiter : IDefaultPageWaiter
    {
        private readonly ILogger _logger;
        private readonly IUIManager _UIManager;

        public DefaultPageWaiter(ILogger<DefaultPageWaiter> logger, IUIManager uIManager)
        {
            _logger = logger;
            _UIManager = uIManager;
        }

        public void Wait(TimeSpan? timeoutInterval = null, int pollingInterval = 5)
        {
            // A missing UI manager is treated like being on the page already: the method returns
            // at once.
            if (_UIManager == null || _UIManager.IsStartOrDefaultPage) return;

            timeoutInterval ??= TimeSpan.FromMinutes(15);

            _logger.LogInformation($"Очікування виходу на StartOrDefaultPage. timeoutInterval = {timeoutInterval}, pollingInterval = {pollingInterval} c.");

            using var cts = new CancellationTokenSource(timeoutInterval.Value);

            var token = cts.Token;

            // Polling means the wait can overshoot the timeout by up to one interval. With the
            // 5-second default, a 15-minute timeout may end after 15:05.
            while (!_UIManager.IsStartOrDefaultPage && !token.IsCancellationRequested)
            {
                Thread.Sleep(pollingInterval * 1000);
            }
        }

        public async Task WaitAsync(TimeSpan? timeoutInterval = null, int pollingInterval = 5, CancellationToken ct = default)
        {
            if (_UIManager == null || _UIManager.IsStartOrDefaultPage) return;

            timeoutInterval ??= TimeSpan.FromMinutes(15);

            _logger.LogInformation($"[Async] Очікування виходу на StartOrDefaultPage. timeoutInterval = {timeoutInterval}, pollingInterval = {pollingInterval} c.");

            // Linking the caller's token means either the timeout or an outside cancel ends the
            // wait.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(timeoutInterval.Value);

            var token = cts.Token;
            try
            {
                while (!_UIManager.IsStartOrDefaultPage && !token.IsCancellationRequested)
                {
                    // Passing the token makes cancellation interrupt the delay at once instead of
                    // waiting out the interval.
                    await Task.Delay(TimeSpan.FromSeconds(pollingInterval), token);
                }
            }
            catch (OperationCanceledException ex)
            {
                // таймаут або скасування — виходимо
                _logger.LogWarning(ex.Message);
            }
        }


    }
}
