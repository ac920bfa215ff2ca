/*
 * Builds a MonoPushPoller and starts it while the wrapper is being constructed. Unlike the other
 * wrappers, it reads PaymentTimeLimitMinutes by sending a GetKioskProperty request through MediatR
 * and waits for the answer on .Result. GetValueOrDefault(15) supplies 15 when no value comes back.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using MediatR;
using Microsoft.Extensions.Logging;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers.Wrappers
{
    public class MonoPushPollerWrapper : BasePushPollerWrapper
    {
        public MonoPushPollerWrapper(
            IServiceProvider serviceProvider,
            ILogger<MonoPushPoller> logger,
            IPollerService pollerService,
            IRequisitesValidator requisitesValidator,           
            IAppUIManager uIManager,
            IMediator mediator,
            IClienveldeNixsContext paymentsContext        
           )
        {
            // .Result blocks the constructing thread until the mediator handler finishes.
            var interval = mediator.Send(new GetKioskProperty(KioskPropertyKeys.PaymentTimeLimitMinutes)).Result.GetValueOrDefault<int>(15);
            Poller = new MonoPushPoller(serviceProvider, logger,
                pollerService,
                requisitesValidator,               
                uIManager,
                mediator,
                paymentsContext,
                interval);

            // The poller starts here, so the page that injects this wrapper finds it already
            // polling.
            Poller.StartAsync().RunSync();
        }
    }
}
