/*
 * Constructs a BankVostokPushPoller from the injected services and starts it immediately, so any
 * component that injects this wrapper gets a poller that is already running. The interval argument
 * is read from the kiosk property PaymentTimeLimitMinutes, with 15 as the default. Start, stop and
 * dispose on the wrapper are then forwarded through BasePushPollerWrapper.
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
    public class BankVostokPushPollerWrapper : BasePushPollerWrapper
    {
        public BankVostokPushPollerWrapper(
            IServiceProvider serviceProvider,
            ILogger<BankVostokPushPoller> logger,
            IPollerService pollerService,
            IRequisitesValidator requisitesValidator,
            IAppUIManager uIManager,
            IMediator mediator,
            IClienveldeNixsContext paymentsContext,
            IKioskPropertyProvider kioskPropertyProvider
            )
        {
            var interval = kioskPropertyProvider.GetInt(KioskPropertyKeys.PaymentTimeLimitMinutes, 15);
            Poller = new BankVostokPushPoller(serviceProvider, logger,
                pollerService,
                requisitesValidator,
                uIManager,
                mediator,
                paymentsContext,
                interval);

            // RunSync is applied to the start task because the constructor cannot await it.
            Poller.StartAsync().RunSync();
        }
    }
}
