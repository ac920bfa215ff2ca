/*
 * Hooks the Blazor circuit lifecycle. Opening and closing a circuit are logged, reported to the
 * health service and followed by a UI state reset, while connection drops and recoveries are only
 * logged. Each override runs its own step first and then the base method, and every step catches
 * and logs its own errors, so the base call is always reached. Repeated drop notifications are
 * collapsed into one warning until the connection comes back up.
 */
using Galdelin.Kiosk.Common.Interfaces.Health;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;

namespace Galdelin.Kiosk.App.BlazorApp.Services.CircuitHandlers
{
    public class ForceDisposeCircuitHandler : CircuitHandler
    {
        private readonly ILogger<ForceDisposeCircuitHandler> _logger;
        private readonly IAppUIManager _appUIManager;
        private readonly IHealthService _healthService;

        /// <summary>
        /// 0 means no drop has been logged since the last up event, 1 means one has; it is changed
        /// with Interlocked so two concurrent drop callbacks cannot both see 0.
        /// </summary>
        private int _isDownHandled;
        
        public ForceDisposeCircuitHandler(
            ILogger<ForceDisposeCircuitHandler> logger,
            IAppUIManager appUIManager,
            IHealthService healthService
            )
        {
            _logger = logger;
            _appUIManager = appUIManager;
            _healthService = healthService;
        }

        public override async Task OnCircuitOpenedAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            await BeforeOnCircuitOpenedAsync(circuit, cancellationToken);
            await base.OnCircuitOpenedAsync(circuit, cancellationToken);
        }

        public override async Task OnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            await BeforeOnCircuitClosedAsync(circuit, cancellationToken);
            await base.OnCircuitClosedAsync(circuit, cancellationToken);
        }

        public override async Task OnConnectionDownAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            await BeforeOnConnectionDownAsync(circuit, cancellationToken);
            await base.OnConnectionDownAsync(circuit, cancellationToken);
        }

        public override async Task OnConnectionUpAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            await BeforeOnConnectionUpAsync(circuit, cancellationToken);
            await base.OnConnectionUpAsync(circuit, cancellationToken);
        }


        private async Task BeforeOnCircuitOpenedAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation($"Circuit \"{circuit.Id}\" Open.");
                // The health service is told before the reset, so the notification still goes out
                // if ResetStateAsync throws.
                _healthService.CircuitOpened();
                await _appUIManager.ResetStateAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error during before circuit \"{circuit.Id}\" opened.");
            }
        }

        private async Task BeforeOnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation($"Circuit \"{circuit.Id}\" disposed.");
                // Open and close both reset UI state, so it is reset at each end of a circuit's
                // life.
                _healthService.CircuitClosed();
                await _appUIManager.ResetStateAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error during before circuit \"{circuit.Id}\" disposal.");
            }
        }

        private async Task BeforeOnConnectionUpAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            try
            {
                // Clears the flag so the next drop is logged again; for example down, down, up,
                // down gives a warning, a debug skip, an info line and a warning.
                Interlocked.Exchange(ref _isDownHandled, 0);
                _logger.LogInformation($"Circuit \"{circuit.Id}\" connection up!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error during before circuit \"{circuit.Id}\" opened.");
            }
        }

        private async Task BeforeOnConnectionDownAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            // Exchange returns the old value, so only the call that turns 0 into 1 goes on to log
            // the warning.
            if (Interlocked.Exchange(ref _isDownHandled, 1) == 1)
            {
                _logger.LogDebug($"Circuit \"{circuit.Id}\" connection Down already handled for this circuit instance, skipping.");
                return;
            }

            try
            {
                _logger.LogWarning($"Circuit \"{circuit.Id}\" connection went down!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error during before circuit \"{circuit.Id}\" disposal.");
            }
        }
    }
}
