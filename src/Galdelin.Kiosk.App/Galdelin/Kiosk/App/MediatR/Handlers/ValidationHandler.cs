/*
 * Reacts to the outcome of payment-details validation by first reporting it to the UI manager and
 * then choosing where the kiosk goes next. The success path continues only when ValidationComplete
 * returns false. It then picks, in order, the payment-method router for a change of service, a
 * validation page named for the current service, the multi-service page, or the payment-method
 * router's next page. The error path navigates only when ValidationFailed returns false.
 */
namespace Galdelin.Kiosk.App.MediatR.Handlers;

using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.App.PageRouter;
using global::Interfaces;
using global::Interfaces.UI;
using global::MediatR;
using Garvifen.BusinessObjects.Validation;
using Processing.Notifications;
using Common.Interfaces.ClientService;
using Controls;

public class ValidationHandler(
    IRouterContext router,
    IClienveldeNixsContext clienveldeNixsContext,
    IAppUIManager uIManager,
    IPaymentMethodNavigationRouter paymentMethodNavigationRouter,
    IServiceDictionary serviceDictionary)
    : INotificationHandler<RequisitesValidationSuccessNotification>,
        INotificationHandler<RequisitesValidationErrorNotification>
{
    public async Task Handle(RequisitesValidationSuccessNotification notification, CancellationToken cancellationToken)
    {
        // The current item is read before RemoveInvalidPayments runs, so the page lookup below
        // uses the item as it was before removal.
        var currentService = clienveldeNixsContext.CurrentItem;
        clienveldeNixsContext.RemoveInvalidPayments();

        // Notification
        await uIManager.ValidationChanged(ValidationStatus.Success, notification.Args);
        // ValidationChanged is awaited first, so the status is reported before the completion
        // result decides whether this handler navigates.
        var handled = await uIManager.ValidationComplete(notification.Args);

        if (handled == false)
        {
            // A change-of-service validation skips the page lookup and hands straight to the
            // payment-method router.
            var isCangeServices = clienveldeNixsContext.IsValidationForChangeService;
            if (isCangeServices)
            {
                await paymentMethodNavigationRouter.LoadNextPageAsync(router.CurrentPage);
                return;
            }

            // Multi-service mode is on if the context says so or the "MultiServiceValidationPage"
            // setting is true.
            var isMultiService = clienveldeNixsContext.IsMultiService ||
                                 serviceDictionary.GetValue<bool>("MultiServiceValidationPage");

            var nextPage = clienveldeNixsContext.GetValidationPage(currentService, out _);
            // With no page configured for the service, multi-service mode goes to the
            // multi-service page and otherwise to the router's next page.
            if (string.IsNullOrEmpty(nextPage))
            {
                if (isMultiService)
                {
                    uIManager.LoadMultipleServicesPage();
                    return;
                }

                await paymentMethodNavigationRouter.LoadNextPageAsync(router.CurrentPage);
            }
            else
            {
                router.Navigate(nextPage);
            }
        }
    }

    public async Task Handle(RequisitesValidationErrorNotification notification, CancellationToken cancellationToken)
    {
        // Notification
        await uIManager.ValidationChanged(ValidationStatus.Error, notification.Args);
        var handled = await uIManager.ValidationFailed(notification.Args);

        // RazorPage
        if (handled == false && !router.IsBlazorPage)
        {
            router.Navigate("validation/failed");
        }
    }
}
