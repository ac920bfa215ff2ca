/*
 * Poller for the Mono push flow. It keeps the request building and response handling of
 * BasePushPoller unchanged and adds an app UI manager and a mediator for its own use. The
 * constructor passes the shared services to the base and then assigns PaymentsContext and both
 * delegates to the same values the base set.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers
{
    public class MonoPushPoller : BasePushPoller<MonoPushRequest, MonoPushResponse>
    {
        /// <summary>
        /// Init-only, so only a constructor or object initializer can set these.
        /// </summary>
        protected IAppUIManager UIManager { get; init; }
        protected IMediator Mediator { get; init; }

        public MonoPushPoller(IServiceProvider serviceProvider, ILogger<MonoPushPoller> logger,
            IPollerClient<MonoPushRequest, MonoPushResponse> pollerClient,
            IRequisitesValidator requisitesValidator,
            IAppUIManager uIManager,
            IMediator mediator,
            IClienveldeNixsContext paymentsContext,
            int intervalSeconds) : base
              (serviceProvider, logger, requisitesValidator, paymentsContext, pollerClient, intervalSeconds)
        {
            UIManager = uIManager;
            Mediator = mediator;
            PaymentsContext = paymentsContext;
            GetRequest = GetPollRequest;
            ReceiveMessage = ReceivePollResponse;
        }
    }
}
