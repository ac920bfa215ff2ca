/*
 * Builds a BankPushPoller from the injected services and starts it during construction, so polling
 * is already running once the wrapper is resolved. The interval argument is the kiosk property
 * PaymentTimeLimitMinutes, with 15 given as the default. Later start, stop and dispose calls reach
 * the poller through BasePushPollerWrapper.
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
    public class BankPushPollerWrapper : BasePushPollerWrapper
    {
        public BankPushPollerWrapper(
            IServiceProvider serviceProvider,
            ILogger<BankPushPoller> logger,
            IPollerService pollerService,
            IRequisitesValidator requisitesValidator,
            IAppUIManager uIManager,
            IMediator mediator,
            IClienveldeNixsContext paymentsContext,
            IKioskPropertyProvider kioskPropertyProvider
           )
        {
            var interval = kioskPropertyProvider.GetInt(KioskPropertyKeys.PaymentTimeLimitMinutes, 15);
            Poller = new BankPushPoller(serviceProvider, logger,
                pollerService,
                requisitesValidator,
                uIManager,
                mediator,
                paymentsContext,
                interval);

            // A constructor cannot await, so RunSync is applied to the start task here.
            Poller.StartAsync().RunSync();
        }
    }
}
