/*
 * Handles the ClearServicesContextRequest notification by returning the UI to the default page and
 * resetting the payment finalizer's state, all synchronously.
 */
using Galdelin.Kiosk.Controls;
using Interfaces.UI;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;

namespace Galdelin.Kiosk.App.MediatR.Handlers;

public class ClearClientContextHandler : INotificationHandler<ClearServicesContextRequest>
{
    private readonly IRouterContext _routerContext;
    private readonly IUIManager _uIManager;
    private readonly BlazorApp.Providers.Interfaces.IPaymentFinalizer _paymentFinalizer;

    public ClearClientContextHandler(
        IRouterContext routerContext,
        IUIManager uIManager,
        BlazorApp.Providers.Interfaces.IPaymentFinalizer paymentFinalizer)
    {
        _routerContext = routerContext;
        _uIManager = uIManager;
        _paymentFinalizer = paymentFinalizer;
    }

    public Task Handle(ClearServicesContextRequest notification, CancellationToken cancellationToken)
    {
        // The default page is requested before the finalizer is reset, and the handler returns an
        // already completed task once both calls return.
        _uIManager.LoadDefaultPage();
        _paymentFinalizer.ResetState();

        return Task.CompletedTask;
    }
}
