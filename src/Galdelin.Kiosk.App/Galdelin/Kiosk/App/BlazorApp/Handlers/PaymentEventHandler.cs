/*
 * Makes the UI follow the payments receiver's events from the kiosk's start. The payment
 * finalizer (OnNeedFinalizePayments) and the receiver-state navigation (StateChanged, StateError)
 * subscribe to the receiver when they are created; this hosted service creates them when the host
 * starts, so no event is missed before a page first asks for them.
 */
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Handlers;

public class PaymentEventHandler : IHostedService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<PaymentEventHandler> _logger;

    public PaymentEventHandler(IServiceProvider serviceProvider, ILogger<PaymentEventHandler> logger)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _serviceProvider.GetRequiredService<IPaymentFinalizer>();
        _serviceProvider.GetRequiredService<IPaymentsReceiverNavigationService>();
        _logger.LogInformation("Події приймача платежів передаються в UI.");
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
