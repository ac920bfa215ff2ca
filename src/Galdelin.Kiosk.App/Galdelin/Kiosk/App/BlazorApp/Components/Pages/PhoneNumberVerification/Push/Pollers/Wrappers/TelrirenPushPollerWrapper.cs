/*
 * Creates an TelrirenPushPoller with the injected services and starts it inside the constructor, so
 * the wrapper already holds a running poller when the container hands it out. The interval comes
 * from the kiosk property PaymentTimeLimitMinutes, with 15 passed as the default.
 * BasePushPollerWrapper then forwards start, stop and dispose calls to this poller.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.Interfaces.Providers;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers.Wrappers
{
    public class TelrirenPushPollerWrapper : BasePushPollerWrapper
    {
        public TelrirenPushPollerWrapper(
            IServiceProvider serviceProvider,
            ILogger<TelrirenPushPoller> logger,
            IPollerService pollerService,
            IRequisitesValidator requisitesValidator,
            IAppUIManager uIManager,
            IMediator mediator,
            IClienveldeNixsContext paymentsContext,
            IKioskPropertyProvider kioskPropertyProvider
           )
        {
            var interval = kioskPropertyProvider.GetInt(KioskPropertyKeys.PaymentTimeLimitMinutes, 15);
            Poller = new TelrirenPushPoller(serviceProvider, logger,
                pollerService,
                requisitesValidator,
                uIManager,
                mediator,
                paymentsContext,
                interval);

            // RunSync is applied to the start task because a constructor cannot await it.
            Poller.StartAsync().RunSync();
        }
    }
}
